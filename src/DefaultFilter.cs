/*
 * Three plugin factories, for sidewall, aggregate and tread filters. Each keeps the settings
 * passed to CreatePlugin and hands them to a new filter on every GetFilter call, so CreatePlugin
 * has to be called first. Each factory also reports a fixed FilterDataType and type string, and
 * forwards GetProcessingResult to its filter's static lookup.
 */
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

using ScanDataLib;
using CalibrationUtil;
using Util;
using BytewiseSetting;

namespace TorveTra
{
    #region SidewallFilter
    internal class DefaultSidewallFilterFactory : IFilterFactory, PluginUtil.IGeo360FactoryPluginCreator<IFilterFactory>
    {
        public static string m_filter_type = "DefaultBytewiseSidewallFilter";
        private BytewiseSettingsTemplateImp m_settings;

        /// <summary>
        /// Returns itself rather than a new factory, so each call replaces the settings that later
        /// filters receive; this one is public, unlike the explicit implementations in the other
        /// two factories.
        /// </summary>
        public IFilterFactory CreatePlugin(BytewiseSettingsTemplateImp settings)
        {
            m_settings = settings;
            return this;
        }

        /// <summary>
        /// Each call builds a new filter; before CreatePlugin it receives null settings.
        /// </summary>
        IFilter IFilterFactory.GetFilter()
        {
            return new DefaultSidewallFilter(m_settings);
        }

        FilterDataType IFilterFactory.GetFilterPos()
        {
            return FilterDataType.Sidewall;
        }

        string IFilterFactory.GetFilterType()
        {
            return DefaultSidewallFilterFactory.m_filter_type;
        }
        public IProcessingResult GetProcessingResult(string type)
        {
            return DefaultSidewallFilter.GetProcessingResult(type);
        }
    }
    #endregion

    #region AggregateFilter
    internal class DefaultAggregateFilterFactory : IFilterFactory, PluginUtil.IGeo360FactoryPluginCreator<IFilterFactory>
    {
        /// <summary>
        /// DefaultAggregateFilter.GetFilterType returns this same field, so the filter and its
        /// factory report one type.
        /// </summary>
        public static string m_filter_type = "DefaultBytewiseAggregateFilter";
        private BytewiseSettingsTemplateImp m_settings;

        IFilter IFilterFactory.GetFilter()
        {
            // The DefaultAggregateFilter constructor reads members of settings at once, so null
            // settings (CreatePlugin not yet called) throw there.
            return new DefaultAggregateFilter(m_settings);
        }

        FilterDataType IFilterFactory.GetFilterPos()
        {
            return FilterDataType.Aggregate;
        }

        string IFilterFactory.GetFilterType()
        {
            return DefaultAggregateFilterFactory.m_filter_type;
        }

        /// <summary>
        /// Explicit implementation, reachable only through the plugin-creator interface.
        /// </summary>
        IFilterFactory PluginUtil.IGeo360FactoryPluginCreator<IFilterFactory>.CreatePlugin(BytewiseSettingsTemplateImp settings)
        {
            this.m_settings = settings;
            return this;
        }

        /// <summary>
        /// Delegates to DefaultAggregateFilter, which maps only "SWProcessingResult" and returns
        /// null for any other name.
        /// </summary>
        public IProcessingResult GetProcessingResult(string type)
        {
            return DefaultAggregateFilter.GetProcessingResult(type);
        }
    }
    #endregion

    #region TreadFilter
    /// <summary>
    /// Same pattern as the aggregate factory, here for tread filters.
    /// </summary>
    internal class DefaultTreadFilterFactory : ScanDataLib.IFilterFactory, PluginUtil.IGeo360FactoryPluginCreator<ScanDataLib.IFilterFactory>
    {
        public static string m_filter_type = "DefaultBytewiseTreadFilter";
        private BytewiseSettingsTemplateImp m_settings;

        IFilter IFilterFactory.GetFilter()
        {
            return new DefaultTreadFilter(m_settings);
        }

        FilterDataType IFilterFactory.GetFilterPos()
        {
            return FilterDataType.Tread;
        }

        string IFilterFactory.GetFilterType()
        {
            return DefaultTreadFilterFactory.m_filter_type;
        }

        IFilterFactory PluginUtil.IGeo360FactoryPluginCreator<ScanDataLib.IFilterFactory>.CreatePlugin(BytewiseSettingsTemplateImp settings)
        {
            this.m_settings = settings;
            return this;
        }

        public IProcessingResult GetProcessingResult(string type)
        {
            return DefaultTreadFilter.GetProcessingResult(type);
        }
    }
    #endregion
}
