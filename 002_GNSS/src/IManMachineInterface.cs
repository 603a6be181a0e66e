using System;
using System.Drawing;

namespace GNSS
{
    /// <summary>
    /// User interface services handed in by the library's caller through Application.MMI.
    /// </summary>
    public interface IManMachineInterface
    {
        string GetLocalizedString(string value);
        Image GetImage(string value);
    }
}
