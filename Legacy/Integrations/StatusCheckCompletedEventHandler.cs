using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Torrador.DeviceManager.Legacy.Integrations
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.6.1586.0")]
    public delegate void StatusCheckCompletedEventHandler(object sender, StatusCheckCompletedEventArgs e);
}
