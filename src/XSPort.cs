/*
 * Holds one navigation target: the origin of a reference attachment together with the description
 * shown for it in the station list. The form builds one per attachment and reads Origin when
 * zooming.
 */
using System.Windows.Forms;
using Bentley.GeometryNET;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.MstnPlatformNET;
using Bentley.MstnPlatformNET.WinForms;

namespace ORD.Utilities
{
    public class XSPort
    {
        DPoint3d _origin;
        string _station;

        public DPoint3d Origin { get => _origin; set => _origin = value; }
        public string Station { get => _station; set => _station = value; }

        /// <summary>
        /// Starts with a default point and an empty station.
        /// </summary>
        public XSPort()
        {
            _origin = new DPoint3d();
            _station = "";
        }

        public XSPort(DPoint3d NewOriginPoint, string NewStation)
        {
            _origin = NewOriginPoint;
            _station = NewStation;
        }
    }

}
