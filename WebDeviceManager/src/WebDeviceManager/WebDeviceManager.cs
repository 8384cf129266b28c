/*
 * Tests whether an FTP or HTTPS target can take a backup file by connecting and then uploading
 * that file, and declares two group-record shapes: one flat and one nested. Each check method
 * returns "Success" or the exception message, so callers get a string in every case and no
 * exception from the upload step. The FTP-style checks make two separate requests, a directory
 * listing and then an upload. The HTTPS check makes one PUT upload and changes the process-wide
 * certificate validation callback while doing so.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Net;
using System.Net.Security;
namespace WebDeviceManager
{
    /// <summary>
    /// Flat group record: Parent_Id links a row to its parent by group_id, and Parent_Name is
    /// carried alongside it.
    /// </summary>
    public class FlatObject
    {
        public int group_id { get; set; }
        public string Name { get; set; }
        public int Parent_Id { get; set; }
        public string Parent_Name { get; set; }
        public string ClassName { get; set; }
        public string ActualParentGroupid { get; set; }
        public string emailid { get; set; }
    }

    /// <summary>
    /// Same fields as FlatObject plus a Children list, so a group tree can be held with each node
    /// owning its sub-groups.
    /// </summary>
    public class RecursiveObject
    {
        public int group_id { get; set; }
        public string Name { get; set; }
        public int Parent_Id { get; set; }
        public string Parent_Name { get; set; }
        public string ClassName { get; set; }
        public string ActualParentGroupid { get; set; }
        public string emailid { get; set; }
        /// <summary>
        /// Null until a caller assigns a list; nothing here creates it.
        /// </summary>
        public List<RecursiveObject> Children { get; set; }
    }

    /// <summary>
    /// Static checks that take a target url, credentials and a local backup file path, and report
    /// the outcome as a string.
    /// </summary>
    public class Connection_Validate
    {
        /// <summary>
        /// Lists the directory at url to test the login, then uploads the file at filepath to url
        /// itself, so url must name the target file and not just a folder.
        /// </summary>
        public static string Check_FTP_Connection(string url, string username, string password, string filepath, string filename)
        {
            // filepath contains backup file path
            try
            {
                // Only WebException is caught around this probe; any other exception from creating
                // or casting the request propagates to the caller.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential(username, password);
                using (var resp = (FtpWebResponse)request.GetResponse())
                {
                }
            }
            catch (WebException ex)
            {
                // A failed listing ends the check here, so no upload is tried.
                return ex.Message;
            }


            //upload
            try
            {
                // A new request is needed because an FtpWebRequest object serves a single
                // operation.
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(username, password);
                // The whole file is read into memory before sending, and ContentLength is set to
                // its exact size.
                byte[] filedata = File.ReadAllBytes(filepath);
                request.ContentLength = filedata.Length;
                using Stream reqStream = request.GetRequestStream();
                reqStream.Write(filedata, 0, filedata.Length);
                reqStream.Close();
                FtpWebResponse ftpResponse = (FtpWebResponse)request.GetResponse();
                ftpResponse.Close();
                // Success is returned only after the server's upload response has been received
                // and closed.
                return "Success";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }


        /// <summary>
        /// Uploads the file with an HTTP PUT to url followed by filename, using the given
        /// credentials.
        /// </summary>
        public static string Check_HTTPS_Connection(string url, string username, string password, string filepath, string filename)
        {
            // filepath contains backup file path
            try
            {
                WebClient myWebClient = new WebClient();
                myWebClient.Credentials = new NetworkCredential(username, password);
                // This callback is process-wide: it accepts a certificate only when there are no
                // SSL policy errors, and it stays set for every later HTTPS connection in the
                // process.
                ServicePointManager.ServerCertificateValidationCallback = (senderX, certificate, chain, sslPolicyErrors) => { return sslPolicyErrors == SslPolicyErrors.None; };
                myWebClient.UploadFile(url + filename, "PUT", filepath);
                return "Success";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Runs the same two steps as Check_FTP_Connection, a listing probe and then an upload of
        /// filepath to url itself, over SSL (AUTH TLS), and returns the same kinds of strings.
        /// </summary>
        public static string Check_FTPS_Connection(string url, string username, string password, string filepath, string filename)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential(username, password);
                request.EnableSsl = true;
                using (var resp = (FtpWebResponse)request.GetResponse())
                {
                }
            }
            catch (WebException ex)
            {
                return ex.Message;
            }


            //upload
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
                request.Method = WebRequestMethods.Ftp.UploadFile;
                request.Credentials = new NetworkCredential(username, password);
                request.EnableSsl = true;
                byte[] filedata = File.ReadAllBytes(filepath);
                request.ContentLength = filedata.Length;
                using Stream reqStream = request.GetRequestStream();
                reqStream.Write(filedata, 0, filedata.Length);
                reqStream.Close();
                FtpWebResponse ftpResponse = (FtpWebResponse)request.GetResponse();
                ftpResponse.Close();
                return "Success";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
