// Stand-in for the CAD host's platform API (see README.md): the add-in base class and its loading,
// the session with its active design, model and view, key-ins, and the host's form adapter.
// Only what src/ and the stand-in host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET.WinForms;
using Bentley.ResourceManagement;

namespace Bentley.ResourceManagement
{
    /// <summary>An owner whose lifetime a window can be tied to.</summary>
    public interface IMatchLifetime { }
}

namespace Bentley.MstnPlatformNET
{
    public class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    public abstract class AddIn : IMatchLifetime
    {
        static readonly List<AddIn> loaded = new List<AddIn>();
        readonly Dictionary<string, MethodInfo> keyins = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        string taskId;

        protected AddIn(IntPtr mdlDesc) { }

        public delegate void ReloadEventHandler(AddIn sender, ReloadEventArgs eventArgs);
        public delegate void UnloadedEventHandler(AddIn sender, UnloadedEventArgs eventArgs);
        public delegate void ModelChangedEventHandler(AddIn sender, ModelChangedEventArgs eventArgs);
        // The stand-in never reloads an add-in, so it keeps no reload handlers.
        public event ReloadEventHandler ReloadEvent { add { } remove { } }
        public event UnloadedEventHandler UnloadedEvent;
        public event ModelChangedEventHandler ModelChangedEvent;

        protected abstract int Run(string[] commandLine);

        protected virtual void OnUnloading(UnloadingEventArgs eventArgs) { }

        /// <summary>mdl load: creates the class the assembly marks with this task ID, reads its key-in table and runs it.</summary>
        internal static void Load(string taskId)
        {
            if (loaded.Exists(a => a.taskId == taskId))
            {
                Console.WriteLine(taskId + " is already loaded");
                return;
            }
            Assembly assembly = Assembly.Load(taskId);
            Type type = assembly.GetTypes().First(t => t.GetCustomAttribute<AddInAttribute>()?.MdlTaskID == taskId);
            var addIn = (AddIn)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero }, null);
            addIn.taskId = taskId;
            string table = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("commands.xml"));
            foreach (XElement handler in table == null ? new XElement[0] : XDocument.Load(assembly.GetManifestResourceStream(table)).Descendants("KeyinHandler"))
            {
                string function = (string)handler.Attribute("Function");
                int dot = function.LastIndexOf('.');
                addIn.keyins[(string)handler.Attribute("Keyin")] = assembly.GetType(function.Substring(0, dot), true)
                    .GetMethod(function.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            }
            loaded.Add(addIn);
            addIn.Run(new string[0]);
        }

        /// <summary>mdl unload: tells the add-in, then closes the forms attached to it.</summary>
        internal static void Unload(string taskId)
        {
            AddIn addIn = loaded.Find(a => a.taskId == taskId);
            if (addIn == null)
            {
                Console.WriteLine(taskId + " is not loaded");
                return;
            }
            loaded.Remove(addIn);
            addIn.OnUnloading(new UnloadingEventArgs());
            addIn.UnloadedEvent?.Invoke(addIn, new UnloadedEventArgs());
            Adapter.CloseAttached(addIn);
        }

        /// <summary>Runs a loaded add-in's key-in, the first word, with the rest of the text; false if none has it.</summary>
        internal static bool RunKeyin(string keyword, string rest)
        {
            AddIn addIn = loaded.Find(a => a.keyins.ContainsKey(keyword));
            addIn?.keyins[keyword].Invoke(null, new object[] { rest });
            return addIn != null;
        }

        internal static void RaiseModelChanged(ModelChangedEventArgs.ChangeType change)
        {
            foreach (AddIn addIn in loaded.ToArray())
            {
                addIn.ModelChangedEvent?.Invoke(addIn, new ModelChangedEventArgs { Change = change });
            }
        }

        public class ReloadEventArgs : EventArgs { }

        public class UnloadedEventArgs : EventArgs { }

        public class UnloadingEventArgs : EventArgs { }

        public class ModelChangedEventArgs : EventArgs
        {
            public enum ChangeType { Active }

            public ChangeType Change { get; internal set; }
        }
    }

    public class Session
    {
        static Viewport activeViewport;
        DgnFile activeFile;
        DgnModel activeModel;

        public static Session Instance { get; } = new Session();

        public static Viewport GetActiveViewport() => activeViewport;

        public DgnFile GetActiveDgnFile() => activeFile;

        public DgnModel GetActiveDgnModel() => activeModel;

        /// <summary>Opens a design file; its first model becomes active in a new view.</summary>
        public void OpenDesign(string path)
        {
            activeFile = new DgnFile(path);
            activeModel = activeFile.Models[0];
            activeViewport = new Viewport();
        }

        /// <summary>Runs a key-in as the host's key-in field does; one that nothing handles is printed.</summary>
        public void Keyin(string keyin)
        {
            keyin = keyin.Trim();
            string[] words = keyin.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string command = string.Join(" ", words.Take(2)).ToLowerInvariant();
            string name = words.Length == 3 ? words[2].Trim() : "";
            if (command == "mdl load")
            {
                AddIn.Load(name);
            }
            else if (command == "mdl unload")
            {
                AddIn.Unload(name);
            }
            else if (command == "model active")
            {
                DgnModel model = activeFile.Models.Find(m => m.Name == name);
                if (model == null)
                {
                    Console.WriteLine("No model named " + name);
                    return;
                }
                activeModel = model;
                AddIn.RaiseModelChanged(AddIn.ModelChangedEventArgs.ChangeType.Active);
            }
            else if (words.Length == 0 || !AddIn.RunKeyin(words[0], keyin.Substring(words[0].Length).Trim()))
            {
                Console.WriteLine("Key-in: " + keyin);
            }
        }
    }

    public class Viewport
    {
        double extent = 100;

        public DPoint3d Center { get; private set; }

        /// <summary>Centres the view on the point, its extent scaled by the factor.</summary>
        public void Zoom(DPoint3d newCenter, double factor, bool normalize)
        {
            Center = newCenter;
            extent *= factor;
            Console.WriteLine("View centred on " + Center + ", extent " + extent);
        }
    }
}

namespace Bentley.MstnPlatformNET.WinForms
{
    /// <summary>A form the host tracks; one attached to an add-in closes when that add-in unloads.</summary>
    public class Adapter : Form
    {
        static readonly List<Adapter> attached = new List<Adapter>();
        IMatchLifetime owner;

        public void AttachAsTopLevelForm(IMatchLifetime owner, bool keepLocation)
        {
            this.owner = owner;
            attached.Remove(this);
            attached.Add(this);
        }

        public void DetachFromMicroStation() => attached.Remove(this);

        internal static void CloseAttached(IMatchLifetime owner)
        {
            attached.FindAll(a => a.owner == owner).ForEach(a => a.Close());
        }
    }
}
