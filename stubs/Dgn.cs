// Stand-in for the CAD host's design-file API (see README.md): a design read from a plain text
// file, its models and their reference attachments. Only what src/ and the stand-in host call.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
        }
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    public class DgnAttachment
    {
        DPoint3d masterOrigin;

        internal DgnAttachment(string description, DPoint3d origin)
        {
            AttachDescription = description;
            masterOrigin = origin;
        }

        public string AttachDescription { get; }

        public void GetMasterOrigin(ref DPoint3d origin)
        {
            origin = masterOrigin;
        }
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
            foreach (string line in File.ReadAllLines(path))
            {
                string[] parts = line.Split(',');
                if (parts[0].Trim().Length == 0)
                {
                    continue;
                }
                DgnModel model = FindModel(parts[0].Trim());
                if (model == null)
                {
                    model = new DgnModel(parts[0].Trim());
                    Models.Add(model);
                }
                if (parts.Length == 5)
                {
                    var origin = new DPoint3d(Coordinate(parts[2]), Coordinate(parts[3]), Coordinate(parts[4]));
                    model.Attachments.Add(new DgnAttachment(parts[1].Trim(), origin));
                }
                else if (parts.Length != 1)
                {
                    throw new InvalidDataException("Expected model,description,x,y,z or a model name: " + line);
                }
            }
        }

        internal DgnModel FindModel(string name)
        {
            return Models.Find(m => m.Name == name);
        }

        static double Coordinate(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }

    public class DgnModel
    {
        internal readonly string Name;
        internal readonly List<DgnAttachment> Attachments = new List<DgnAttachment>();

        internal DgnModel(string name)
        {
            Name = name;
        }

        public DgnAttachmentCollection GetDgnAttachments()
        {
            return new DgnAttachmentCollection(Attachments);
        }
    }

    public class DgnAttachmentCollection : IEnumerable<DgnAttachment>
    {
        readonly List<DgnAttachment> attachments;

        internal DgnAttachmentCollection(List<DgnAttachment> list)
        {
            attachments = new List<DgnAttachment>(list);
        }

        public IEnumerator<DgnAttachment> GetEnumerator()
        {
            return attachments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
