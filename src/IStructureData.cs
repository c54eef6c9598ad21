/*
 * Connection contract: current item XML and trigger controls mapped to event names.
 */
using System.Collections.Generic;
using System.Web.UI;

namespace Fenromex.SP.Innovator.WebParts
{
    public interface IStructureData
    {
        string CurrentItemXml { get; }
        Dictionary<Control, string> TriggerControls { get; }
    }
}
