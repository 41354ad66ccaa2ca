/*
 * Chooses between manual and automatic deskewing.
 */
using System.Windows;
using System.Windows.Controls;
namespace DocumentCapture.V3.ViewModel
{
    public enum DeskewCommandType
    {
        Manual,
        Auto
    }
}
