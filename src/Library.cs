using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;

namespace ConnectivityCheck
{
    /// <summary>
    /// The checks that Program runs. Each returns the line that Program prints or writes into the
    /// Result cell; a failure returns what went wrong instead of throwing.
    /// </summary>
    public class Library
    {
        /// <summary>
        /// Pings the server; it is reachable when it answers.
        /// </summary>
        public string CheckServer(string server)
        {
            return Check("Server " + server, delegate
            {
                IPStatus status = new Ping().Send(server).Status;
                if (status != IPStatus.Success)
                {
                    throw new PingException(status.ToString());
                }
            });
        }

        public string CheckDbConnection(string connectionString)
        {
            return Check("Database", delegate
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                }
            });
        }

        public string CheckFile(string path)
        {
            return Check("File " + path, delegate { File.OpenRead(path).Close(); });
        }

        public string CheckDirectory(string path)
        {
            return Check("Directory " + path, delegate { Directory.GetFileSystemEntries(path); });
        }

        public string CheckWebSite(string url)
        {
            return Check("Website " + url, delegate { Get(url); });
        }

        public string CheckWebService(string url)
        {
            return Check("Web service " + url, delegate { Get(url); });
        }

        /// <summary>
        /// Sends a GET to the URL, and throws unless it answers 200 OK.
        /// </summary>
        private static void Get(string url)
        {
            using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create(url).GetResponse())
            {
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new WebException((int)response.StatusCode + " " + response.StatusDescription);
                }
            }
        }

        /// <summary>
        /// Runs the check and says whether the target is reachable, or what went wrong.
        /// </summary>
        private static string Check(string target, Action check)
        {
            try
            {
                check();
                return target + " is reachable.";
            }
            catch (Exception ex)
            {
                return target + " is not reachable: " + ex.GetBaseException().Message;
            }
        }
    }
}
