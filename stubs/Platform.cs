// Stand-in for the CAD host's platform API (see README.md): the add-in base class and its
// loading, the session with its active design, model and view, key-ins, and the host's form
// adapter. Only what src/ and the stand-in host call.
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
    public interface IMatchLifetime
    {
    }
}

namespace Bentley.MstnPlatformNET
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AddInAttribute : Attribute
    {
        public string MdlTaskID { get; set; }
    }

    public abstract class AddIn : IMatchLifetime
    {
        static readonly List<AddIn> loaded = new List<AddIn>();
        readonly List<KeyValuePair<string, MethodInfo>> keyinHandlers = new List<KeyValuePair<string, MethodInfo>>();
        string taskId;

        protected AddIn(IntPtr mdlDesc)
        {
        }

        public delegate void ReloadEventHandler(AddIn sender, ReloadEventArgs eventArgs);
        public delegate void UnloadedEventHandler(AddIn sender, UnloadedEventArgs eventArgs);
        public delegate void ModelChangedEventHandler(AddIn sender, ModelChangedEventArgs eventArgs);

        public event ReloadEventHandler ReloadEvent;
        public event UnloadedEventHandler UnloadedEvent;
        public event ModelChangedEventHandler ModelChangedEvent;

        protected abstract int Run(string[] commandLine);

        protected virtual void OnUnloading(UnloadingEventArgs eventArgs)
        {
        }

        /// <summary>mdl load: creates the add-in class the assembly marks with this task ID and runs it.</summary>
        internal static void Load(string taskId, string[] commandLine)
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
            // The key-in table is the assembly's embedded commands.xml: each KeyinHandler names the
            // static method that runs its key-in.
            string table = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("commands.xml"));
            if (table != null)
            {
                foreach (XElement handler in XDocument.Load(assembly.GetManifestResourceStream(table)).Descendants("KeyinHandler"))
                {
                    string function = (string)handler.Attribute("Function");
                    int dot = function.LastIndexOf('.');
                    MethodInfo method = assembly.GetType(function.Substring(0, dot), true).GetMethod(function.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    addIn.keyinHandlers.Add(new KeyValuePair<string, MethodInfo>((string)handler.Attribute("Keyin"), method));
                }
            }
            loaded.Add(addIn);
            addIn.Run(commandLine);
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

        /// <summary>Runs a key-in from a loaded add-in's table with the rest of the text; false if none has it.</summary>
        internal static bool RunKeyin(string keyin)
        {
            foreach (AddIn addIn in loaded.ToArray())
            {
                foreach (KeyValuePair<string, MethodInfo> handler in addIn.keyinHandlers)
                {
                    if (Session.TakeWords(keyin, handler.Key, out string rest))
                    {
                        handler.Value.Invoke(null, new object[] { rest });
                        return true;
                    }
                }
            }
            return false;
        }

        internal static void RaiseModelChanged(ModelChangedEventArgs.ChangeType change)
        {
            foreach (AddIn addIn in loaded.ToArray())
            {
                addIn.ModelChangedEvent?.Invoke(addIn, new ModelChangedEventArgs(change));
            }
        }

        public class ReloadEventArgs : EventArgs
        {
        }

        public class UnloadedEventArgs : EventArgs
        {
        }

        public class UnloadingEventArgs : EventArgs
        {
        }

        public class ModelChangedEventArgs : EventArgs
        {
            public enum ChangeType
            {
                Active,
            }

            internal ModelChangedEventArgs(ChangeType change)
            {
                Change = change;
            }

            public ChangeType Change { get; }
        }
    }

    public class Session
    {
        static Viewport activeViewport;
        DgnFile activeFile;
        DgnModel activeModel;

        public static Session Instance { get; } = new Session();

        public static Viewport GetActiveViewport()
        {
            return activeViewport;
        }

        public DgnFile GetActiveDgnFile()
        {
            return activeFile;
        }

        public DgnModel GetActiveDgnModel()
        {
            return activeModel;
        }

        /// <summary>Opens a design file; its first model becomes active in a new view.</summary>
        public void OpenDesign(string path)
        {
            activeFile = new DgnFile(path);
            activeModel = activeFile.Models[0];
            activeViewport = new Viewport();
        }

        /// <summary>Runs a key-in as the host's key-in field does; one the host does not handle is printed.</summary>
        public void Keyin(string keyin)
        {
            keyin = keyin.Trim();
            if (TakeWords(keyin, "mdl load", out string rest))
            {
                string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                AddIn.Load(words[0], words.Skip(1).ToArray());
            }
            else if (TakeWords(keyin, "mdl unload", out rest))
            {
                AddIn.Unload(rest);
            }
            else if (TakeWords(keyin, "model active", out rest))
            {
                DgnModel model = activeFile?.FindModel(rest);
                if (model == null)
                {
                    Console.WriteLine("No model named " + rest);
                    return;
                }
                activeModel = model;
                AddIn.RaiseModelChanged(AddIn.ModelChangedEventArgs.ChangeType.Active);
            }
            else if (!AddIn.RunKeyin(keyin))
            {
                Console.WriteLine("Key-in: " + keyin);
            }
        }

        /// <summary>True when the key-in starts with these words, case ignored; rest is the text after them.</summary>
        internal static bool TakeWords(string keyin, string words, out string rest)
        {
            rest = keyin.Length > words.Length ? keyin.Substring(words.Length).Trim() : "";
            return keyin.StartsWith(words, StringComparison.OrdinalIgnoreCase)
                && (keyin.Length == words.Length || keyin[words.Length] == ' ');
        }
    }

    public class Viewport
    {
        public DPoint3d Center { get; private set; }

        public double Extent { get; private set; } = 100;

        /// <summary>Centres the view on the point, its extent scaled by the factor.</summary>
        public void Zoom(DPoint3d newCenter, double factor, bool normalize)
        {
            Center = newCenter;
            Extent *= factor;
            Console.WriteLine("View centred on " + Center + ", extent " + Extent);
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
            if (!attached.Contains(this))
            {
                attached.Add(this);
            }
        }

        public void DetachFromMicroStation()
        {
            attached.Remove(this);
            owner = null;
        }

        internal static void CloseAttached(IMatchLifetime owner)
        {
            foreach (Adapter form in attached.FindAll(a => a.owner == owner))
            {
                form.Close();
            }
        }
    }
}
