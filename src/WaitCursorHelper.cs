/*
 * Shows the wait cursor on a form until Dispose puts back the cursor it had before.
 */
using System;
using System.Windows.Forms;

namespace AddOnImporter
{
    public class WaitCursorHelper : IDisposable
    {
        private Form _form;
        private Cursor _originalCursor;

        public WaitCursorHelper(Form form)
        {
            _form = form;
            _originalCursor = form.Cursor;
            _form.Cursor = Cursors.WaitCursor;
        }

        /// <summary>
        /// Any error while restoring is swallowed, so a second Dispose, after _form is cleared,
        /// also returns quietly.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _form.Cursor = _originalCursor;
            }
            catch
            {
                //catch all
            }

            _form = null;
        }
    }
}
