/*
 * Declares a MAPI mail action class deriving from MailActionBase with its own Send override.
 */
namespace Mivolix.Mail
{
    class MapiMailAction:  MailActionBase
    {
        public MapiMailAction()
        {
        }

        public override void Send()
        {
        }
    }
}
