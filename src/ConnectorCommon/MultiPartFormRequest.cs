/*
 * Builds a multipart/form-data body in memory from text fields and file parts, each opened by the
 * same boundary line. BuildRequest appends the closing boundary once, locks the body against
 * further writes, and posts it with an HttpWebRequest in 8 KB blocks. When a MediaAsyncOperation
 * is given, BuildRequest reports progress after each block and checks it for cancellation. The
 * returned request has its body fully written, and the caller reads the response.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace Obvivia.ConnectorCommon
{
    /// <summary>
    /// Support for uploads with an HTTPWebRequest
    /// </summary>
    #region http://www.fiddler2.com/fiddler/samples/submitdemo.txt
    /*
     * POST /DumpPostAsForm.php HTTP/1.1
     * Content-Type: multipart/form-data; boundary=BD183BE8-D011-4951-91A3-E3DD3185E85F
     * Host: 127.0.0.1:8888
     * Content-Length: 530
     * Expect: 100-continue
	 * Proxy-Connection: Keep-Alive
     * 
     * --BD183BE8-D011-4951-91A3-E3DD3185E85F
     * Content-Disposition: form-data; name="PostNum"
     * 
     * 1254042445368
     * --BD183BE8-D011-4951-91A3-E3DD3185E85F
     * Content-Disposition: form-data; name="sample"
     * 
     * HelloWorld
     * --BD183BE8-D011-4951-91A3-E3DD3185E85F
     * Content-Disposition: form-data; name="theFile"; filename="helloworld.php"
     * Content-Type: application/x-php
     * 
     * <?
     * // This is the HelloWorld.php file!
     * 
     * echo "HelloWorld!";
     * ?>
     * 
     * --BD183BE8-D011-4951-91A3-E3DD3185E85F
     * Content-Disposition: form-data; name="Submit"
     * 
     * Submit
     * --BD183BE8-D011-4951-91A3-E3DD3185E85F--
     * 
     */
    #endregion
    public class MultiPartFormRequest: DisposableObject
    {
        #region Data

        /// <summary>
        /// The boundary is the current tick count in lowercase hex, so two requests built in the
        /// same tick share a boundary string.
        /// </summary>
        private string sBoundary = DateTime.Now.Ticks.ToString("x", System.Globalization.CultureInfo.InvariantCulture);
        /// <summary>
        /// Each part opens with "--", the boundary and CRLF, as multipart/form-data requires.
        /// </summary>
        private string sFieldBoundary;
        /// <summary>
        /// Set once the closing boundary is written. After that, both Write overloads throw.
        /// </summary>
        private bool bCompleted = false;
        MemoryStream ms = new MemoryStream();
        /// <summary>
        /// Keeps a readable copy of everything written, with binary parts shown only by their
        /// length.
        /// </summary>
        StringBuilder sbDebug = new StringBuilder();


        #endregion
        #region Lifetime

        public MultiPartFormRequest()
        {
            // For example, a boundary of "8cc1" gives the part prefix "--8cc1\r\n".
            sFieldBoundary = "--" + sBoundary + "\r\n";
        }

        /// <summary>
        /// Nothing is released here, and the memory stream is left to the garbage collector.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
        }

        #endregion
        #region Properties

        public string Boundary
        {
            get
            {
                return sBoundary;
            }
        }


        #endregion
        #region Lower level write functions

        private void Write(string s)
        {
            if (bCompleted)
            {
                throw new Exception("Cannot change a completed request");
            }

            // Text is encoded as UTF-8, so field names and values outside ASCII appear as
            // multi-byte sequences in the body.
            byte[] data = UTF8Encoding.UTF8.GetBytes(s);
            

            ms.Write(data, 0, data.Length);
            sbDebug.Append(s);
        }

        private void Write(byte[] Data)
        {
            if (bCompleted)
            {
                throw new Exception("Cannot change a completed request");
            }

            ms.Write(Data, 0, Data.Length);
            sbDebug.AppendFormat("[Data (len={0})]", Data.Length);
        }
        #endregion
        #region Upper level write functions

        /// <summary>
        /// Writes the part header, a blank line, the value and a terminating CRLF. Name and Value
        /// are inserted as they are, without escaping quotes or line breaks.
        /// </summary>
        public void AddField(string Name, string Value)
        {
            Write(sFieldBoundary);
            Write("Content-Disposition: form-data; name=\"" + Name + "\"\r\n\r\n" + Value + "\r\n");
        }

        /// <summary>
        /// Name and Filename are optional and are left out of the header when null or empty.
        /// ContentType is always written.
        /// </summary>
        public void AddFile(string Name, string Filename, string ContentType, byte[] Data)
        {
            Write(sFieldBoundary);
            Write("Content-Disposition: form-data");
		    if (!string.IsNullOrEmpty(Name))
            {
			    Write("; name=\"" + Name + "\"");
            }

		    if (!string.IsNullOrEmpty(Filename))
            {
			    Write("; filename=\"" +  Filename + "\"");
            }

		    // The blank line after Content-Type separates the part headers from the raw bytes that
		    // follow.
		    Write("\r\nContent-Type: " + ContentType + "\r\n\r\n");
            Write(Data);
            Write("\r\n");
        }
        #endregion
        #region Building

        // Progress operation must be set when this is called from a worker thread
        public HttpWebRequest BuildRequest(string TargetURL, MediaAsyncOperation Progress)
        {
            HttpWebRequest hwr = null;

            try
            {
                // Assemble all the pieces
                if (!bCompleted)
                {
                    // The closing boundary has a trailing "--" and is written only on the first
                    // call, so calling BuildRequest again resends the same body.
                    Write("--" + sBoundary + "--\r\n");
                    bCompleted = true;
                    ms.Close();
                }
                // ToArray still works after MemoryStream.Close, so the closed buffer can be read
                // here.
                byte[] data = ms.ToArray();

                // Create wire-level request
                hwr = (HttpWebRequest)(WebRequest.Create(TargetURL));
                hwr.ContentLength = data.Length;
                hwr.ContentType = "multipart/form-data; boundary=" + sBoundary;
                hwr.Method = "POST";

                const int BLOCK_SIZE = 8192;
                int nRemaining = data.Length;

                // Send the data
                using (Stream str = hwr.GetRequestStream())
                {
                    while (nRemaining > 0)
                    {
                        int nBlock = Math.Min(BLOCK_SIZE, nRemaining);
                        // The offset is the number of bytes already sent. For example, a
                        // 20000-byte body is sent as 8192, 8192 and then 3616 bytes.
                        str.Write(data, data.Length - nRemaining, nBlock);
                        nRemaining -= nBlock;

                        if (Progress != null)
                        {
                            // Cancellation is checked only between blocks. The operation is marked
                            // canceled before the exception goes through the catch, which aborts
                            // the request.
                            if (Progress.CancelRequested)
                            {
                                Progress.Cancel();
                                throw new Exception("cancel");
                            }
                            // Using the same 20000-byte body, progress goes 0.4096, 0.8192 and
                            // then 1.0. Percent clamps values to the range 0 to 1.
                            Progress.Percent = (data.Length - nRemaining) / ((float)data.Length);
                        }
                        System.GC.Collect();
                    }
                }
            }
            catch (Exception ex)
            {
                // hwr is still null if WebRequest.Create itself failed, so there is nothing to
                // abort in that case.
                if (hwr != null)
                {
                    hwr.Abort();
                }
                throw ex;
            }

            return hwr;
        }
        #endregion
    }
}
