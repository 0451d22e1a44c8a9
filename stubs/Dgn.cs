// Stand-in for the CAD host's design-file API (see README.md): a design read from a plain text
// file, its models and their reference attachments. Only what src/ and the stand-in host call.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;

namespace Bentley.GeometryNET
{
    public struct DPoint3d
    {
        public double X, Y, Z;

        public DPoint3d(double x, double y, double z)
        {
            X = x; Y = y; Z = z;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    public class DgnAttachment
    {
        internal DPoint3d MasterOrigin;

        public string AttachDescription { get; internal set; }

        public void GetMasterOrigin(ref DPoint3d origin) => origin = MasterOrigin;
    }
}

namespace Bentley.DgnPlatformNET
{
    /// <summary>A design: one line per attachment "model,description,x,y,z", or a bare model name.</summary>
    public class DgnFile
    {
        internal readonly List<DgnModel> Models = new List<DgnModel>();

        internal DgnFile(string path)
        {
            // Unlike the host, which reads binary design files, this stub reads text: each line is
            // split on commas and trimmed, lines whose first field is empty are skipped, and a
            // repeated model name adds to the model already made.
            foreach (string[] parts in File.ReadAllLines(path).Select(l => l.Split(',').Select(p => p.Trim()).ToArray()).Where(p => p[0] != ""))
            {
                DgnModel model = Models.Find(m => m.Name == parts[0]);
                if (model == null)
                {
                    Models.Add(model = new DgnModel { Name = parts[0] });
                }
                if (parts.Length == 5)
                {
                    double[] xyz = parts.Skip(2).Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                    model.Attachments.Add(new DgnAttachment { AttachDescription = parts[1], MasterOrigin = new DPoint3d(xyz[0], xyz[1], xyz[2]) });
                }
                else if (parts.Length != 1)
                {
                    throw new InvalidDataException("Expected model,description,x,y,z or a model name: " + string.Join(",", parts));
                }
            }
        }
    }

    public class DgnModel
    {
        internal string Name;
        internal readonly List<DgnAttachment> Attachments = new List<DgnAttachment>();

        public DgnAttachmentCollection GetDgnAttachments() => new DgnAttachmentCollection(Attachments);
    }

    public class DgnAttachmentCollection : List<DgnAttachment>
    {
        internal DgnAttachmentCollection(IEnumerable<DgnAttachment> attachments) : base(attachments) { }
    }
}
