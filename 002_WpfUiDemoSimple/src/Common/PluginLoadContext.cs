/*
 * A collectible AssemblyLoadContext for one plugin assembly, so the plugin can be unloaded. Load
 * asks an AssemblyDependencyResolver built from the plugin's path for each dependency's file. It
 * returns null for names it cannot resolve, which lets the default context supply them.
 */
using System.Reflection;
using System.Runtime.Loader;

namespace Wpf.Ui.Demo.Simple.Common
{
    /// <summary>
    /// 测试方案插件（Dll\型号.dll）的可卸载加载上下文；插件依赖的程序集从插件所在目录解析。
    /// </summary>
    public class PluginLoadContext : AssemblyLoadContext
    {
        private readonly AssemblyDependencyResolver mResolver;

        public PluginLoadContext(string pluginPath) : base(isCollectible: true)
        {
            mResolver = new AssemblyDependencyResolver(pluginPath);
        }

        protected override Assembly Load(AssemblyName assemblyName)
        {
            string path = mResolver.ResolveAssemblyToPath(assemblyName);
            return path != null ? LoadFromAssemblyPath(path) : null;
        }
    }
}
