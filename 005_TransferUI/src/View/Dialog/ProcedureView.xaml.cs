/*
 * The busy box of a short job on the device (add, rename or delete a playlist, delete tracks, app
 * jobs): it shows the job's message from its ProcedureViewModel or AppProgressViewModel, which
 * closes it when the job ends.
 */
using System.Windows;

namespace TransferUI.View.Dialog
{
    public partial class ProcedureView : Window
    {
        public ProcedureView()
        {
            InitializeComponent();
        }
    }
}
