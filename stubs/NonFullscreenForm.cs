// Stand-in for NonFullscreenForm, the Windows Mobile helper class that Quick derives from: a form
// that does not fill the screen. Only the member that Quick uses is here.
using System.Windows.Forms;

namespace EBL
{
    public class NonFullscreenForm : Form
    {
        /// <summary>
        /// When true the form opens centred on the screen.
        /// </summary>
        public bool CenterFormOnScreen
        {
            get { return StartPosition == FormStartPosition.CenterScreen; }
            set { StartPosition = value ? FormStartPosition.CenterScreen : FormStartPosition.Manual; }
        }
    }
}
