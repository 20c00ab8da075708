using System.Windows.Forms;

namespace ObraVio
{
    /// <summary>
    /// The window that stays open while the launcher's run lasts; closing it records the end.
    /// </summary>
    class MainForm : Form
    {
        public MainForm()
        {
            this.Text = "ObraVio " + Globals._Program_Version;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            Globals._LogController.SetEnd();
            base.OnFormClosed(e);
        }
    }
}
