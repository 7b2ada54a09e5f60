/*
 * Wraps an Excel workbook in a temporary file and an open OLE DB connection to it, exposed through
 * the IDbTransaction interface. A constructor first puts the workbook at the temp path, either by
 * writing a byte array or by copying a template file. It then opens the connection with a
 * connection string whose {0} placeholder is filled with that path. Callers run commands on
 * Connection, may keep one data reader in Reader, and can read the file back with
 * GetBinaryFileContent. Commit, Rollback and Dispose all run the same cleanup, which closes the
 * reader and the connection and deletes the temp file.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;

namespace BridaNia.HubEdition.RuntimePlatform {
    public class ExcelTransaction : MarshalByRefObject, IDbTransaction {
        private String _fileNameWithPath = null;
        private OleDbConnection _conn = null;
        private OleDbDataReader _reader = null;
        private String _connectionString = null;

        /// <summary>
        /// Assigning a new reader closes the previous one if it is still open, so only the most
        /// recently assigned reader is left open by this object.
        /// </summary>
        public OleDbDataReader Reader {
            get { return _reader; }
            set {
                if (_reader != null && !_reader.IsClosed) {
                    _reader.Close();
                }
                _reader = value;
            }
        }

        public ExcelTransaction(String tempFileNameWithPath, byte[] excelContent,
                                bool writeTransaction)
                                : this(tempFileNameWithPath, excelContent,
                                       writeTransaction, null) { }

        /* Tell the connection to ignore header rows or not */
        public bool ConnPropUseHeaders = true;

        public ExcelTransaction(String tempFileNameWithPath, byte[] excelContent,
                                bool writeTransaction, String alternateConnectionString) {
            // An empty array is rejected before any temp file is created, so nothing needs
            // deleting on this path.
            if (excelContent.GetLength(0) == 0) {
                throw new Exception("Error - could not read from file. Empty "+
                                    "(0 bytes) excel file received.");
            }
            this._fileNameWithPath = tempFileNameWithPath; /* Save for later delete */
            
            FileStream fs = new FileStream(this._fileNameWithPath, FileMode.Create,
                                           FileAccess.Write);
            BinaryWriter w = new BinaryWriter(fs);
            w.Write(excelContent);
            w.Flush();
            w.Close();

            if (alternateConnectionString != null) {
                this._connectionString = alternateConnectionString;
            } else {
                // IMEX=1 is added only for read transactions. For example, with ConnPropUseHeaders
                // at its initial true and writeTransaction false, this yields Extended Properties
                // "Excel 8.0;HDR=YES;IMEX=1", and Data Source is later filled with the temp path.
                this._connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"Excel 8.0;HDR=" +
                    (ConnPropUseHeaders ? "YES" : "NO") + (writeTransaction ? "" : ";IMEX=1") + "\"";
            }

            try {
                this._conn = new OleDbConnection(this.connectionString);
                this._conn.Open();
            } catch (Exception ex) {
                // No transaction is returned to delete the temp file later.
                File.Delete(this._fileNameWithPath);
                throw new Exception("Error - could not read from file. Not a valid/supported excel file. System error - " + ex.Message);
            }
        }

        public ExcelTransaction(String tempFileNameWithPath, String fileTemplatePath, bool writeTransaction) : this(tempFileNameWithPath, fileTemplatePath, writeTransaction, null) { }
        public ExcelTransaction(String tempFileNameWithPath, String fileTemplatePath, bool writeTransaction, String alternateConnectionString) {
            // CopyTo overwrites any file already at the temp path.
            FileInfo fiTemplate = new FileInfo(fileTemplatePath);
            FileInfo fiTemp = fiTemplate.CopyTo(tempFileNameWithPath, true);

            if (alternateConnectionString != null) {
                this._connectionString = alternateConnectionString;
            } else {
                this._connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Extended Properties=\"Excel 8.0;HDR=" +
                    (ConnPropUseHeaders ? "YES" : "NO") + (writeTransaction ? "" : ";IMEX=1") + "\"";
            }

            /* Time to connect: */
            if (fiTemp.Exists) {
                this._fileNameWithPath = tempFileNameWithPath; /* This is the file that the driver is connected to, should be deleted after the transaction */
                // The path is stored before this line because connectionString formats it into
                // Data Source. If the copied file does not exist, no path is stored and Connection
                // stays null.
                this._conn = new OleDbConnection(this.connectionString);
                this._conn.Open();
            }
        }

        IDbConnection IDbTransaction.Connection {      
            get {
                return this._conn;
            }
        }

        public OleDbConnection Connection {
            get {
                return this._conn;
            }
        }

        /// <summary>
        /// This is always Unspecified; the object takes no isolation setting.
        /// </summary>
        public IsolationLevel IsolationLevel {
            get {
                return IsolationLevel.Unspecified;
            }
        }

        /// <summary>
        /// Commit and Rollback neither save nor undo anything themselves; both only release
        /// resources and delete the temp file.
        /// </summary>
        public void Commit() {
            this.freeResources();
        }

        public void Rollback() {
            this.freeResources();
        }

        public void Dispose() {
            this.freeResources();
        }

        /// <summary>
        /// An alternate connection string passes through the same String.Format call, so its {0}
        /// also becomes the temp path.
        /// </summary>
        private string connectionString { 
            get {
                return String.Format(this._connectionString,this._fileNameWithPath);
            }
        }

        /// <summary>
        /// Each try/finally nulls its field even when Close or Delete throws, so a repeated call
        /// skips those steps. The reader stays referenced, but the IsClosed check keeps it from
        /// being closed twice.
        /// </summary>
        private void freeResources() {
            if (this._reader != null && !this._reader.IsClosed) {
                this._reader.Close();
            }
            try {
                if (this._conn != null) {
                    this._conn.Close();
                }
            } finally {
                this._conn = null;
            }
            try {
                if (this._fileNameWithPath != null) {
                    File.Delete(this._fileNameWithPath);
                }
            } finally {
                this._fileNameWithPath = null;
            }
        }

        /// <summary>
        /// Call this before Commit, Rollback or Dispose, because those delete the file and clear
        /// the path. The buffer is sized to the file length at the time of the call.
        /// </summary>
        public void GetBinaryFileContent(out byte [] buffer) {
            FileInfo fileInfo = new FileInfo(_fileNameWithPath);
            buffer = new Byte [fileInfo.Length];
            BinaryReader fileReader = new BinaryReader(fileInfo.OpenRead());
            fileReader.Read(buffer,0,(int)fileInfo.Length);
            fileReader.Close();
        }
    }
}
