using System.Windows.Forms;
using ServiceReference = QvTM1FormsConnector.WebRef;
using ESObjects;
using QlikView.Qvx.QvxLibrary;

namespace QvTM1FormsConnector
{
    /// <summary>
    ///     Represents the design-time connection of ES with the base QVX Server engine.
    /// </summary>
    public class ESServer : QvxServer
    {
        #region fields

        /// <summary>
        /// Null until the login dialog succeeds with a non-empty URL; once set, the login dialog is
        /// never shown again for this server instance.
        /// </summary>
        private string ConnString;
        private LoginDlg LoginDlg = new LoginDlg();
        /// <summary>
        /// Created lazily and reused, so every CreateConnection call returns the same connection
        /// object.
        /// </summary>
        private ESConnection ServerConnection { get; set; }

        #endregion

        #region properties

        private bool IsConnected
        {
            get { return ConnString != null; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        ///     Creates the connection to the underlying system based on the connection string.
        /// </summary>
        /// <returns>An instance of a ESConnection object to enable data access.</returns>
        public override QvxConnection CreateConnection()
        {
            ESManager.ESTraceLog.AddItem("Enter CreateConnection",
                System.Diagnostics.EventLogEntryType.Information);
            if (ServerConnection == null)
            {
                ServerConnection = new ESConnection();
            }
            ESManager.ESTraceLog.AddItem("Leave CreateConnection",
                System.Diagnostics.EventLogEntryType.Information);
            return ServerConnection;
        }

        /// <summary>
        ///     Creates (an optionallly modifies) the connection string in the library.
        /// </summary>
        /// <returns>A string representing the basic connection paramaters for the ESConnection.</returns>
        public override string CreateConnectionString()
        {
            ESManager.ESTraceLog.AddItem("Enter CreateConnectionString",
                System.Diagnostics.EventLogEntryType.Information);
            // Short-circuit order matters: the dialog is only shown when no connection string
            // exists yet.
            if (!IsConnected && (LoginDlg.ShowDialog() == DialogResult.OK))
            {
                // Persists dialog-entered values in user settings before the string is built.
                Properties.Settings.Default.Save();

                if (!string.IsNullOrEmpty(LoginDlg.URL))
                {
                    // Values are inserted unescaped, so a value containing ';' or '=' would split
                    // into extra key/value pairs when the string is parsed; the password is stored
                    // in plain text in the string.
                    ConnString = string.Format("Server={0};AuthMethod={1};UserName={2};Password={3};CAMNamespace={4};CAMDispatchUri={5}",
                        LoginDlg.URL, LoginDlg.AuthMethod, LoginDlg.UserName, LoginDlg.Password, LoginDlg.CAMNamespace, LoginDlg.CAMDispatchUri);
                }
            }
            ESManager.ESTraceLog.AddItem("Leave CreateConnectionString",
                System.Diagnostics.EventLogEntryType.Information);
            // Returns null when the dialog is cancelled or the URL is empty.
            return ConnString;
        }

        public override string CustomCaption
        {
            get
            {
                ESManager.ESTraceLog.AddItem("Enter CustomCaption",
                    System.Diagnostics.EventLogEntryType.Information);
                return "TM1 Select";
            }
        }


        /// <summary>
        /// Creates the SELECT statement to extract a single table
        /// </summary>
        /// <returns>Select statement to retrieve the data - typically a SQL SELECT statement</returns>
        public override string CreateSelectStatement()
        {
            ESManager.ESTraceLog.AddItem("Enter CreateSelectStatement",
                System.Diagnostics.EventLogEntryType.Information);
            if ((LoginDlg != null) && (!string.IsNullOrEmpty(LoginDlg.URL)))
            {
                // The selection dialog can set its DialogResult to Cancel while constructing, for
                // example when it cannot load; that case is skipped without showing it.
                var d = new SelectionDlg(LoginDlg.URL, this.LoginDlg.TM1Connection);
                if (d.DialogResult != DialogResult.Cancel)
                {
                    // Parents the dialog to the host window handle so it shows as owned by the
                    // host application.
                    d.Owner = (Form)Control.FromHandle(MParentWindow);
                    d.Parent = d.Owner;
                    if (d.ShowDialog() == DialogResult.OK)
                    {
                        // This early return skips the "Leave" trace entry.
                        return d.GetSelectStatement();
                    }
                }
            }
            ESManager.ESTraceLog.AddItem("Leave CreateSelectStatement",
                System.Diagnostics.EventLogEntryType.Information);
            return null;
        }

        #endregion
    }
}
