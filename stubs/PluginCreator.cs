// Stand-in for the host's PluginUtil: the creator interface through which the host builds each
// factory, handing in its settings.
using BytewiseSetting;

namespace PluginUtil
{
    public interface IGeo360FactoryPluginCreator<T>
    {
        T CreatePlugin(BytewiseSettingsTemplateImp settings);
    }
}
