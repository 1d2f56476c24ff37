/*
 * Checks whether an installer package file on disk is present, readable and the expected package,
 * and reads values from its Property table through msi.dll. Validate moves from cheap file-system
 * checks to opening the database with ReadProperty, and stops at the first failure. Each failure
 * is recorded as an MsiPackageState with a human-readable Detail, so callers get a status instead
 * of an exception. ReadProperty opens the database, a parameterised view, a parameter record and a
 * result record in that order, and releases every handle it obtained in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RhinoInstallRepair
{
    internal static class MsiDatabase
    {
        /// <summary>
        /// Return codes compared against msi.dll results: 234 asks for a larger string buffer, and
        /// 259 from a fetch means the query matched no row.
        /// </summary>
        private const uint ERROR_SUCCESS      = 0;
        private const uint ERROR_MORE_DATA    = 234;
        private const uint ERROR_NO_MORE_ITEMS = 259;

        private const int MSIDBOPEN_READONLY = 0;

        /// <summary>
        /// P/Invoke declarations for msi.dll; all but MsiCreateRecord return a Windows error code,
        /// and each handle they hand out must be released with MsiCloseHandle.
        /// </summary>
        [DllImport("msi.dll", EntryPoint = "MsiOpenDatabaseW", ExactSpelling = true,
                   CharSet = CharSet.Unicode)]
        private static extern uint MsiOpenDatabaseW(string szDatabasePath,
                                                    IntPtr szPersist,
                                                    out IntPtr phDatabase);

        [DllImport("msi.dll", EntryPoint = "MsiDatabaseOpenViewW", ExactSpelling = true,
                   CharSet = CharSet.Unicode)]
        private static extern uint MsiDatabaseOpenViewW(IntPtr hDatabase, string szQuery,
                                                        out IntPtr phView);

        [DllImport("msi.dll", EntryPoint = "MsiViewExecute", ExactSpelling = true)]
        private static extern uint MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport("msi.dll", EntryPoint = "MsiViewFetch", ExactSpelling = true)]
        private static extern uint MsiViewFetch(IntPtr hView, out IntPtr phRecord);

        [DllImport("msi.dll", EntryPoint = "MsiRecordGetStringW", ExactSpelling = true,
                   CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordGetStringW(IntPtr hRecord, uint iField,
                                                       StringBuilder szValueBuf,
                                                       ref uint pcchValueBuf);

        [DllImport("msi.dll", EntryPoint = "MsiCreateRecord", ExactSpelling = true)]
        private static extern IntPtr MsiCreateRecord(uint cParams);

        [DllImport("msi.dll", EntryPoint = "MsiRecordSetStringW", ExactSpelling = true,
                   CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordSetStringW(IntPtr hRecord, uint iField, string szValue);

        [DllImport("msi.dll", EntryPoint = "MsiCloseHandle", ExactSpelling = true)]
        private static extern uint MsiCloseHandle(IntPtr hAny);

        /// <summary>
        /// Never throws for a bad file: every early return carries a State, and Detail is set
        /// wherever the reason isn't obvious from the State alone.
        /// </summary>
        public static MsiPackageStatus Validate(string path, string expectedProductCode)
        {
            var st = new MsiPackageStatus { Path = path };
            // A null or empty path means the registry named no package, which differs from a named
            // file that is absent.
            if (string.IsNullOrEmpty(path)) { st.State = MsiPackageState.PathNotRecorded; return st; }

            if (!System.IO.File.Exists(path))
            {
                st.State = MsiPackageState.Missing;
                return st;
            }

            try
            {
                // Length is read before the open test so that a later MSI failure can say the file
                // is 0 bytes.
                var fi = new System.IO.FileInfo(path);
                st.Length = fi.Length;
                // Opening and immediately closing the file proves read access; FileShare.ReadWrite
                // keeps the probe from failing just because another process holds the file open.
                using (System.IO.File.Open(path, System.IO.FileMode.Open,
                                           System.IO.FileAccess.Read,
                                           System.IO.FileShare.ReadWrite)) { }
            }
            catch (System.UnauthorizedAccessException)
            {
                st.State  = MsiPackageState.Unknown;   // readable only from elevated
                st.Detail = "access denied - re-run elevated to check this file";
                return st;
            }
            catch (Exception ex)
            {
                st.State  = MsiPackageState.Unknown;
                st.Detail = "could not read the file: " + ex.Message;
                return st;
            }

            string pc;
            uint   rc;
            try
            {
                // Loader errors from msi.dll surface here as exceptions, not return codes, so they
                // are caught separately and reported as Unknown rather than Unreadable.
                pc = ReadProductCode(path, out rc);
            }
            catch (DllNotFoundException ex)
            { st.State = MsiPackageState.Unknown; st.Detail = "msi.dll unavailable: " + ex.Message; return st; }
            catch (EntryPointNotFoundException ex)
            { st.State = MsiPackageState.Unknown; st.Detail = "msi.dll entry point missing: " + ex.Message; return st; }
            catch (Exception ex)
            {
                st.State = MsiPackageState.Unknown;
                st.Detail = ex.Message;
                return st;
            }

            // Any non-zero code from ReadProperty, including 259 when no ProductCode row exists,
            // marks the package Unreadable with text from Describe.
            if (rc != ERROR_SUCCESS)
            {
                st.State  = MsiPackageState.Unreadable;
                st.Detail = Describe(rc) + (st.Length == 0 ? " - the file is 0 bytes" : "");
                return st;
            }

            st.ProductCode = pc;
            // A mismatch is only reported when both codes are non-empty; comparison trims and
            // ignores case, so "{abc}" matches " {ABC} ", and a missing expected code lets any
            // readable package pass as Ok.
            if (!string.IsNullOrEmpty(expectedProductCode) && !string.IsNullOrEmpty(pc)
                && !string.Equals(pc.Trim(), expectedProductCode.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                st.State  = MsiPackageState.WrongProduct;
                st.Detail = "this file is the package for " + pc.Trim() + ", not " + expectedProductCode;
                return st;
            }
            st.State = MsiPackageState.Ok;
            return st;
        }

        private static string ReadProductCode(string path, out uint rc)
        {
            return ReadProperty(path, "ProductCode", out rc);
        }

        /// <summary>
        /// Returns null whenever rc is non-zero, so rc tells an absent row (259) apart from open or
        /// query failures; rc is assigned before every early return.
        /// </summary>
        public static string ReadProperty(string path, string property, out uint rc)
        {
            IntPtr hDb = IntPtr.Zero, hView = IntPtr.Zero, hRec = IntPtr.Zero, hParam = IntPtr.Zero;
            try
            {
                // The persist argument 0 is the MSI API's read-only open mode, so reading never
                // modifies the package.
                rc = MsiOpenDatabaseW(path, (IntPtr)0, out hDb);
                if (rc != ERROR_SUCCESS) return null;

                // The property name is bound as a record parameter rather than concatenated into
                // the SQL, so names containing quotes need no escaping.
                rc = MsiDatabaseOpenViewW(hDb,
                    "SELECT `Value` FROM `Property` WHERE `Property`=?", out hView);
                if (rc != ERROR_SUCCESS) return null;

                hParam = MsiCreateRecord(1);
                rc = MsiRecordSetStringW(hParam, 1, property);
                if (rc != ERROR_SUCCESS) return null;

                rc = MsiViewExecute(hView, hParam);
                if (rc != ERROR_SUCCESS) return null;

                rc = MsiViewFetch(hView, out hRec);
                if (rc != ERROR_SUCCESS) return null;   // 259 = no such row

                // cch counts characters without the terminator; on 234 msi.dll writes the required
                // length back into cch, e.g. a 70-character value returns 234 with cch = 70, the
                // buffer is rebuilt with room for 71, and the second call succeeds.
                uint cch = 64;
                var buf  = new StringBuilder((int)cch);
                rc = MsiRecordGetStringW(hRec, 1, buf, ref cch);
                if (rc == ERROR_MORE_DATA)
                {
                    buf = new StringBuilder((int)cch + 1);
                    // The buffer size passed in is the builder's actual capacity, which is at
                    // least the required length plus one.
                    cch = (uint)buf.Capacity;
                    rc  = MsiRecordGetStringW(hRec, 1, buf, ref cch);
                }
                return rc == ERROR_SUCCESS ? buf.ToString() : null;
            }
            finally
            {
                // Handles are closed in reverse order of acquisition, and only those actually
                // obtained, so early returns and exceptions leave nothing open.
                if (hRec != IntPtr.Zero)   MsiCloseHandle(hRec);
                if (hParam != IntPtr.Zero) MsiCloseHandle(hParam);
                if (hView != IntPtr.Zero)  MsiCloseHandle(hView);
                if (hDb != IntPtr.Zero)    MsiCloseHandle(hDb);
            }
        }

        /// <summary>
        /// Convenience overload for callers that only want the value: any non-zero code and any
        /// exception, including a missing msi.dll, become null.
        /// </summary>
        public static string ReadProperty(string path, string property)
        {
            try
            {
                uint rc;
                string v = ReadProperty(path, property, out rc);
                return rc == ERROR_SUCCESS ? v : null;
            }
            catch { return null; }
        }

        /// <summary>
        /// Turns a return code into the Detail text shown to the user; codes not listed fall back
        /// to the generic message carrying the number.
        /// </summary>
        private static string Describe(uint rc)
        {
            switch (rc)
            {
                case 110:  return "the file could not be opened (Windows error 110)";
                case 1615: return "the database opened but its Property table is missing or unreadable (1615 ERROR_BAD_QUERY_SYNTAX)";
                case 1619: return "the package could not be opened (1619 ERROR_INSTALL_PACKAGE_OPEN_FAILED)";
                case 1620: return "not a valid installer database (1620 ERROR_INSTALL_PACKAGE_INVALID)";
                case ERROR_NO_MORE_ITEMS: return "the database has no ProductCode property";
                default:   return "Windows Installer error " + rc;
            }
        }
    }
}
