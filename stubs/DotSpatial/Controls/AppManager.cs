// Stand-in for DotSpatial.Controls' Extension and AppManager (DotSpatial is not served): only the
// members this project calls, plus the loading of extensions that the host asks for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DotSpatial.Controls.Header;

namespace DotSpatial.Controls
{
    /// <summary>
    /// A plug-in the AppManager finds, creates and activates.
    /// </summary>
    public abstract class Extension
    {
        public AppManager App { get; set; }

        public bool IsActive { get; private set; }

        public virtual void Activate()
        {
            IsActive = true;
        }

        public virtual void Deactivate()
        {
            IsActive = false;
        }
    }

    /// <summary>
    /// What the host application hands its extensions: the map, the header tool strip and the
    /// project's serialization manager.
    /// </summary>
    public class AppManager
    {
        public AppManager()
        {
            SerializationManager = new SerializationManager(this);
            Extensions = new List<Extension>();
        }

        public IMap Map { get; set; }

        public IHeaderControl HeaderControl { get; set; }

        public SerializationManager SerializationManager { get; private set; }

        public List<Extension> Extensions { get; private set; }

        /// <summary>
        /// The Plugins folder beside the program.
        /// </summary>
        public static string PluginsFolder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"); }
        }

        /// <summary>
        /// Creates every public non-abstract Extension type in the assemblies of the Plugins
        /// folder, gives it App and activates it.
        /// </summary>
        public void LoadExtensions()
        {
            if (!Directory.Exists(PluginsFolder))
            {
                return;
            }
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromPlugins;
            foreach (string file in Directory.GetFiles(PluginsFolder, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetExportedTypes();
                }
                catch (BadImageFormatException)
                {
                    continue;
                }
                foreach (Type type in types.Where(t => t.IsClass && !t.IsAbstract && typeof(Extension).IsAssignableFrom(t)))
                {
                    Extension extension = (Extension)Activator.CreateInstance(type);
                    extension.App = this;
                    Extensions.Add(extension);
                    extension.Activate();
                }
            }
        }

        /// <summary>
        /// Deactivates the active extensions.
        /// </summary>
        public void DeactivateExtensions()
        {
            foreach (Extension extension in Extensions.Where(e => e.IsActive))
            {
                extension.Deactivate();
            }
        }

        private static Assembly ResolveFromPlugins(object sender, ResolveEventArgs args)
        {
            string file = Path.Combine(PluginsFolder, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}
