// Stand-in for DotSpatial.Controls' SerializationManager and SerializingEventArgs (DotSpatial is
// not served): the project file and the events raised around saving and opening a project.
using System;
using System.IO;

namespace DotSpatial.Controls
{
    public class SerializingEventArgs : EventArgs
    {
    }

    public class SerializationManager
    {
        /// <summary>
        /// Raised while a project is saved.
        /// </summary>
        public event EventHandler<SerializingEventArgs> Serializing;

        /// <summary>
        /// Raised after a project's layers are opened.
        /// </summary>
        public event EventHandler<SerializingEventArgs> Deserializing;

        public string CurrentProjectFile { get; set; }

        public string CurrentProjectDirectory
        {
            get { return string.IsNullOrEmpty(CurrentProjectFile) ? null : Path.GetDirectoryName(Path.GetFullPath(CurrentProjectFile)); }
        }
    }
}
