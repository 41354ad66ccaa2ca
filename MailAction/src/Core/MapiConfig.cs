/*
 * Declares an internal delegate type that takes no arguments and returns nothing.
 */
namespace Mivolix.Core
{
  using System.Windows.Forms;

  delegate void XmlElementFoundEventHandler();
}
