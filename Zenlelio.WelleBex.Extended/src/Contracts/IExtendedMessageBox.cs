/*
 * Contract for showing a typed message box with three text options over an owner window, returning
 * an int, and for closing it.
 */
using System.Windows;

namespace Zenlelio.WelleBex.Extended.Contracts
{
    public interface IExtendedMessageBox
    {
        /// <summary>
        /// cancelIndex defaults to -1 and leftTop to the point (0,0).
        /// </summary>
        int ShowExtended(Window owner, MessageBoxType messageBoxType, int selectedIndex, string header, string message,
            string info, string text1, string text1Info, string text2, string text2Info, string text3,
            string text3Info, string moreInfo, int cancelIndex = -1, object? customContent = null,
            Point leftTop = default);

        void Close();
    }
}
