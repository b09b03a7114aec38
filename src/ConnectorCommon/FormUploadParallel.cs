/*
 * Shows a fixed-size modal dialog in which a viewer control runs a set of MediaAsyncOperation
 * instances in parallel and displays their progress. ShowOperations starts the operations and then
 * blocks in ShowDialog until the viewer reports completion, which closes the dialog with OK. The
 * Cancel button stops the operations instead.
 */
using System;

// Items common to all UI forms that display progress in multiple parallel tasks
namespace Obvivia.ConnectorCommon
{
    public partial class FormUploadParallel: System.Windows.Forms.Form
    {
        public FormUploadParallel()
        {
            InitializeComponent();
        }

        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            base.OnPaint(e);
            // The dialog canvas is drawn first and the viewer outline on top of it, so the outline
            // is not painted over.
            DrawSupport.DrawDialogCanvas(this, e.Graphics, this.buttonCancel);
            DrawSupport.Outline(e.Graphics, mediaOperationViewer1);
        }

        public void ShowOperations(string TargetTitle, MediaAsyncOperation[] Operations)
        {
            this.Text = TargetTitle;
            mediaOperationViewer1.StartOperations(Operations);
            this.ShowDialog();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // The designer gives this button DialogResult.Cancel, so on a modal form the click
            // also closes the dialog after the viewer has stopped the operations.
            mediaOperationViewer1.StopOperations();
        }

        private void mediaOperationViewer1_Completed(object sender, EventArgs e)
        {
            // Assigning DialogResult on a form shown with ShowDialog closes it, which returns
            // control to ShowOperations.
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
    }
}
