/*
 * Exposes .NET helpers to AutoLISP inside AutoCAD. One turns an image file into a clipboard bitmap
 * plus a script that pastes it at a given point. One sends a local file to an FTP server by
 * uploading, replacing or appending it. One returns the vertex or control points of a picked or
 * passed curve. Each Lisp-callable method reads positional arguments from a ResultBuffer and
 * answers with a ResultBuffer, and the FTP entry point runs a fixed chain of checks before handing
 * off to private helpers that each open their own FtpWebRequest.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.IO;
using System.Net;
using System.Globalization;
using Microsoft.Win32;
namespace iutility
{
    /// <summary>
    /// Holds the Lisp-callable entry points and their FTP helpers. The class has no fields, so
    /// nothing carries over from one call to the next except files written to disk and the
    /// clipboard contents.
    /// </summary>
    public class DLLWraper
    {
        /// <summary>
        /// Registered as the Lisp function insole. It expects an image path and a point, writes a
        /// padded JPEG copy of the image, puts that image on the clipboard, and writes a script
        /// that pastes and positions it. It returns the script's folder, not the script path, as a
        /// text atom.
        /// </summary>
        [LispFunction("insole")]
        public ResultBuffer dimgole(ResultBuffer rbfArgs)
        {
            // Arguments are read by position. Fewer than two throws from GetValue, and a second
            // argument that is not a point fails the Point3d cast; neither case is caught here.
            TypedValue[] rbfArgsArr = rbfArgs.AsArray();
            string imgPath = System.Convert.ToString(((TypedValue)rbfArgsArr.GetValue(0)).Value);
            Point3d p = (Point3d)((TypedValue)rbfArgsArr.GetValue(1)).Value;

            // All output goes to a fixed subfolder of the machine-wide application data folder, so
            // every call overwrites the files of the previous one.
            string scrFilePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "CADPower\\InsOLE");

            if (!Directory.Exists(scrFilePath))
            {
                Directory.CreateDirectory(scrFilePath);
            }

            string defaultImgPath = scrFilePath + "\\img.jpg";

            // A stale img.jpg is removed first. Any failure to delete it is swallowed, and the
            // Save further down then writes over it or fails on its own.
            try
            {
                if (File.Exists(defaultImgPath))
                {
                    File.Delete(defaultImgPath);
                }
            }
            catch (System.Exception)
            {
            }
            
            // The source can be any format Bitmap can decode. It is redrawn rather than copied, so
            // the saved file is always JPEG whatever the input was.
            Image img = new Bitmap(imgPath);

            // The canvas is 5 pixels wider and taller than the source, and the image is drawn at
            // the top-left corner. For a 200x100 image the canvas is 205x105, leaving a 5-pixel
            // strip on the right and bottom.
            Bitmap canvas = new Bitmap(img.Width + 5, img.Height + 5);
            // Copying the DPI keeps the pasted object's physical size tied to the source image's
            // resolution rather than the default screen DPI.
            canvas.SetResolution(img.HorizontalResolution, img.VerticalResolution);
            using (Graphics gr = Graphics.FromImage(canvas))
            {
                gr.TranslateTransform(0, img.Height);
                gr.TranslateTransform(0, -img.Height);
                gr.DrawImage(img, new PointF(0, 0));
            }
            img.Dispose();

            canvas.Save(defaultImgPath, System.Drawing.Imaging.ImageFormat.Jpeg);
            canvas.Dispose();
            // The saved JPEG is read back, so the clipboard receives exactly the compressed image
            // that was written to disk.
            Image i = Image.FromFile(defaultImgPath);

            // The image is routed through a memory stream so the clipboard image does not depend
            // on img.jpg staying open. The stream is rewound to 0 before FromStream reads it.
            MemoryStream memStream = new MemoryStream();
            i.Save(memStream, System.Drawing.Imaging.ImageFormat.Jpeg);
            i.Dispose();
            memStream.Position = 0;
            Clipboard.SetImage(Image.FromStream(memStream));
            // FileMode.Create truncates any previous InsOLE.scr. Its first line, PASTECLIP, pastes
            // the clipboard image just set above.
            using (FileStream fs = new FileStream(scrFilePath + "\\InsOLE.scr", FileMode.Create))
            using (StreamWriter scrFile = new StreamWriter(fs))
            {
                scrFile.WriteLine("PASTECLIP");
                // These script lines answer PASTECLIP's prompts. The first corner is the requested
                // point and the second is 100 drawing units up and right, so p = (12.5, 3) writes
                // "12.50,3.00" and "112.50,103.00" with a point as decimal separator in every locale.
                scrFile.WriteLine(p.X.ToString("0.00", CultureInfo.InvariantCulture)+","+p.Y.ToString("0.00", CultureInfo.InvariantCulture));
                scrFile.WriteLine((p.X + 100).ToString("0.00", CultureInfo.InvariantCulture) + "," +(p.Y + 100).ToString("0.00", CultureInfo.InvariantCulture));
                // After the paste, entlast is the pasted object. This AutoLISP line moves it from
                // its DXF group 10 point to p, so the object's base lands exactly on the requested
                // point whatever corner PASTECLIP used.
                scrFile.WriteLine("(command \"._move\" (entlast) \"\" (cdr (assoc 10 (entget (entlast)))) \"" + p.X.ToString("0.00", CultureInfo.InvariantCulture) + "," + p.Y.ToString("0.00", CultureInfo.InvariantCulture) + "\")");
            }
            return new ResultBuffer(
                    new TypedValue((int)LispDataType.Text, scrFilePath)
                );
        }

        /// <summary>
        /// Lisp arguments, in order, are local file path, FTP URL of the target directory, user
        /// name, password and an integer flag: 0 refuses to replace, 1 replaces, 2 appends. Every
        /// outcome comes back as a one-element list holding a string, and failures begin with
        /// "Error".
        /// </summary>
        [Autodesk.AutoCAD.Runtime.LispFunctionAttribute("MI_PutRemoteFile")]
        public ResultBuffer MI_PutRemoteFile(ResultBuffer rbfArgs)
        {
            Array rbfArgsArr = rbfArgs.AsArray();
            string rbfFile;
            string rbfFtpUrl;
            string ftpusername;
            string ftppassword;

            // The same buffer is filled on whichever path returns, always as ListBegin, one Text
            // value and ListEnd.
            ResultBuffer rts = new ResultBuffer();

            // Each positional argument is read in its own try block. A missing argument throws
            // IndexOutOfRangeException from GetValue, which becomes an error naming that argument.
            try
            {
                rbfFile = Convert.ToString(((TypedValue)(rbfArgsArr.GetValue(0))).Value);
            }
            catch (System.Exception msg)
            {
                rts.Add(new TypedValue((int)LispDataType.ListBegin));
                rts.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, filename"));
                rts.Add(new TypedValue((int)LispDataType.ListEnd));
                return rts;
            }

            try
            {
                rbfFtpUrl = Convert.ToString(((TypedValue)(rbfArgsArr.GetValue(1))).Value);
            }
            catch (System.Exception msg)
            {
                rts.Add(new TypedValue((int)LispDataType.ListBegin));
                rts.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, ftp url"));
                rts.Add(new TypedValue((int)LispDataType.ListEnd));
                return rts;
            }

            try
            {
                ftpusername = Convert.ToString(((TypedValue)(rbfArgsArr.GetValue(2))).Value);
            }
            catch (System.Exception msg)
            {
                rts.Add(new TypedValue((int)LispDataType.ListBegin));
                rts.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, ftp username"));
                rts.Add(new TypedValue((int)LispDataType.ListEnd));
                return rts;
            }


            try
            {
                ftppassword = Convert.ToString(((TypedValue)(rbfArgsArr.GetValue(3))).Value);
            }
            catch (System.Exception msg)
            {
                rts.Add(new TypedValue((int)LispDataType.ListBegin));
                rts.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, ftp password"));
                rts.Add(new TypedValue((int)LispDataType.ListEnd));
                return rts;
            }

            int overwrite = -1;
            // Convert.ToInt32 accepts integers, reals and numeric strings. A real is rounded, so
            // 1.4 becomes 1, while text such as "yes" fails and returns the flag error.
            try
            {
                overwrite = Convert.ToInt32(((TypedValue)(rbfArgsArr.GetValue(4))).Value);
            }
            catch (System.Exception msg)
            {
                rts.Add(new TypedValue((int)LispDataType.ListBegin));
                rts.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, Possible overwrite flag would be Integer 0 - OverwriteNo, 1 - OverwriteYes, 2 - Append" ));
                rts.Add(new TypedValue((int)LispDataType.ListEnd));
                return rts;
            }

            // The URL is parsed before any check, so a string that is not an absolute URI throws
            // UriFormatException out of the method rather than returning an error list.
            Uri uri = new Uri(rbfFtpUrl);
         
            FileInfo file = new FileInfo(rbfFile);
 
            // The checks run in order: local file present, ftp scheme, name resolution, flag in
            // range, then login. The first failure decides which single error is returned.
            if (!file.Exists) {
                rts.Add(new TypedValue((int)LispDataType.ListBegin));
                rts.Add(new TypedValue((int)LispDataType.Text, "Error: file not exists " + file.FullName));
                rts.Add(new TypedValue((int)LispDataType.ListEnd));
                return rts;
            }

            if (uri.Scheme != Uri.UriSchemeFtp)
            {
                rts.Add(new TypedValue((int)LispDataType.ListBegin));
                rts.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid FTP URL"));
                rts.Add(new TypedValue((int)LispDataType.ListEnd));
                return rts;
            }

            if (!IsNetworkAvailable())
            {
                rts.Add(new TypedValue((int)LispDataType.ListBegin));
                rts.Add(new TypedValue((int)LispDataType.Text, "Error: Internet Not available"));
                rts.Add(new TypedValue((int)LispDataType.ListEnd));
                return rts;
            }

            // This catches integers that converted but lie outside the range, for example 3 or -1.
            if (overwrite != 0 && overwrite != 1 && overwrite != 2)
            {
                rts.Add(new TypedValue((int)LispDataType.ListBegin));
                rts.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, Possible overwrite flag would be Integer 0 - OverwriteNo, 1 - OverwriteYes, 2 - Append"));
                rts.Add(new TypedValue((int)LispDataType.ListEnd));
                return rts;
            }

            // Login is tested against the server root with the given credentials before the target
            // path is touched.
            if (!isValidConnection(uri.Host, ftpusername, ftppassword))
            {
                rts.Add(new TypedValue((int)LispDataType.ListBegin));
                rts.Add(new TypedValue((int)LispDataType.Text, "Error: ftp connection could not be established"));
                rts.Add(new TypedValue((int)LispDataType.ListEnd));
                return rts;
            }

            string ftpdir = uri.LocalPath;

            // The remote name is the URL plus the local file's name, so a URL that ends in a slash
            // produces a double slash at this join.
            if (CheckIfFileExistsOnServer(rbfFtpUrl + "/" + file.Name, ftpusername, ftppassword))
            {

                if (overwrite == 0)
                {
                    rts.Add(new TypedValue((int)LispDataType.ListBegin));
                    rts.Add(new TypedValue((int)LispDataType.Text, "Error: file already exists " + rbfFtpUrl));
                    rts.Add(new TypedValue((int)LispDataType.ListEnd));
                    return rts;
                }
                else if (overwrite == 1)
                {
                    // Delete runs before Upload. If the upload then throws, the deletion has
                    // already taken effect and the error list is returned.
                    try
                    {
                        DeleteFile(rbfFtpUrl + "/" + file.Name, ftpusername, ftppassword);
                        Upload(uri.Host, ftpusername, ftppassword, ftpdir, file.FullName);
                        rts.Add(new TypedValue((int)LispDataType.ListBegin));
                        rts.Add(new TypedValue((int)LispDataType.Text, rbfFtpUrl + "/" + file.Name + " - File Upload success"));
                        rts.Add(new TypedValue((int)LispDataType.ListEnd));
                        return rts;
                    }
                    catch (System.Exception msg)
                    {
                        rts.Add(new TypedValue((int)LispDataType.ListBegin));
                        rts.Add(new TypedValue((int)LispDataType.Text, "Error : " + rbfFtpUrl + "/" + file.Name + " - File Upload Overwrite failed"));
                        rts.Add(new TypedValue((int)LispDataType.ListEnd));
                        return rts;
                    }
                }
                else if (overwrite == 2)
                {
                    // The return value is ignored, so this branch always reports success unless
                    // AppendFileOnServer throws. The bytes go to the file's URL, as in the check above.
                    AppendFileOnServer(new Uri(rbfFtpUrl + "/" + file.Name), ftpusername, ftppassword, file.FullName);
                    rts.Add(new TypedValue((int)LispDataType.ListBegin));
                    rts.Add(new TypedValue((int)LispDataType.Text, rbfFtpUrl + "/" + file.Name + " - File Append success"));
                    rts.Add(new TypedValue((int)LispDataType.ListEnd));
                    return rts;
                }
                else
                {
                    rts.Add(new TypedValue((int)LispDataType.ListBegin));
                    rts.Add(new TypedValue((int)LispDataType.Text, "Error: Invalid arguement, Possible overwrite flag would be Integer 0 - OverwriteNo, 1 - OverwriteYes, 2 - Append"));
                    rts.Add(new TypedValue((int)LispDataType.ListEnd));
                    return rts;
                }
            }
            else
            {
                // Upload shows a failed transfer in a message box and throws it on, so it is
                // returned as an error, as in the overwrite branch.
                try
                {
                    Upload(uri.Host, ftpusername, ftppassword, ftpdir, file.FullName);
                    rts.Add(new TypedValue((int)LispDataType.ListBegin));
                    rts.Add(new TypedValue((int)LispDataType.Text, rbfFtpUrl + "/" + file.Name + " - File Upload success"));
                    rts.Add(new TypedValue((int)LispDataType.ListEnd));
                    return rts;
                }
                catch (System.Exception msg)
                {
                    rts.Add(new TypedValue((int)LispDataType.ListBegin));
                    rts.Add(new TypedValue((int)LispDataType.Text, "Error : " + rbfFtpUrl + "/" + file.Name + " - File Upload failed"));
                    rts.Add(new TypedValue((int)LispDataType.ListEnd));
                    return rts;
                }
            }

        }

        /// <summary>
        /// Sends an FTP DELE for the given URL and returns the server's status text. An FTP error
        /// surfaces as a WebException thrown from GetResponse.
        /// </summary>
        private string DeleteFile(string url, string UserId, string Password)
        { 
            FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(url);
            ftpRequest.Method = WebRequestMethods.Ftp.DeleteFile;
            ftpRequest.Credentials = new NetworkCredential(UserId, Password);
            using (FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse())
            {
                return response.StatusDescription;
            }
        }

        /// <summary>
        /// Tests existence with an FTP SIZE request: any successful reply means the file is there.
        /// </summary>
        private bool CheckIfFileExistsOnServer(string url, string UserId, string Password)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(url);
            request.Credentials = new NetworkCredential(UserId, Password);
            request.Method = WebRequestMethods.Ftp.GetFileSize;
            try
            {
                FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                response.Close();
                return true;
            }
            catch(WebException ex)
            {
                FtpWebResponse response = ex.Response as FtpWebResponse;
                if (response != null && response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                {
                    return false;
                }
            }
            return false;
        }

        public bool DoesFtpDirectoryExist(string host, string localdir, string UserId,string Password)
        {
            bool dirExists = false;
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + host + localdir);
 
                // The URL is shown in a modal message box before the request, so the call waits
                // until the user dismisses it.
                MessageBox.Show("ftp://" + host + localdir);

                request.Credentials = new NetworkCredential(UserId, Password);
                request.Method = WebRequestMethods.Ftp.ListDirectoryDetails;

                // Any successful listing, even an empty one, counts as the directory existing.
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    dirExists = true;
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    FtpWebResponse response = (FtpWebResponse)ex.Response;
                    if (response.StatusCode == FtpStatusCode.ActionNotTakenFileUnavailable)
                    {
                        return false;
                    }
                }
            }
            return dirExists;
        }

        /// <summary>
        /// Opens a name listing of the host's root with the credentials and closes the response at
        /// once. Success means the server accepted the login; any WebException returns false, and
        /// other exception types propagate.
        /// </summary>
        private bool isValidConnection(string host,string user,string password)
        {
            try
            {
                var request = (FtpWebRequest)WebRequest.Create("ftp://"+host);
                request.Method = WebRequestMethods.Ftp.ListDirectory;
                request.Credentials = new NetworkCredential(user, password);            
                request.GetResponse().Close();
            }
            catch (WebException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Treats successful DNS resolution of a fixed public host name as proof of connectivity.
        /// Any exception, including a resolver failure, returns false. It does not contact the FTP
        /// host itself.
        /// </summary>
        public bool IsNetworkAvailable()
        {
            try
            {
                System.Net.Dns.GetHostByName("www.google.com");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads a whole file with STOR to the exact URI given, which must name the target file.
        /// A non-ftp URI returns false without any network traffic.
        /// </summary>
        public static bool UploadFileOnServer(Uri serverUri,string ftpusername,string ftppassword,string fileName)
        {
            if (serverUri.Scheme != Uri.UriSchemeFtp)
            {
                return false;
            }
            FtpWebRequest reqFTP;
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(serverUri);
            reqFTP.Method = WebRequestMethods.Ftp.UploadFile;

            // The file's bytes are sent as they are, so binary content arrives unchanged.
            byte[] fileContents = File.ReadAllBytes(fileName);
            reqFTP.ContentLength = fileContents.Length;

            reqFTP.Credentials = new NetworkCredential(ftpusername, ftppassword);

            Stream requestStream = reqFTP.GetRequestStream();
            requestStream.Write(fileContents, 0, fileContents.Length);
            requestStream.Close();

            // Reading the response completes the transfer. Server or network failures surface
            // here, or at GetRequestStream, as exceptions rather than as a false return.
            FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();

            Console.WriteLine("Append status: {0}", response.StatusDescription);

            response.Close();
            
            return true;
        }

        /// <summary>
        /// Same sequence as UploadFileOnServer but sends APPE, so the server adds the bytes to the
        /// end of the file named by the URI.
        /// </summary>
        public static bool AppendFileOnServer(Uri serverUri,string ftpusername,string ftppassword, string fileName)
        {

            if (serverUri.Scheme != Uri.UriSchemeFtp)
            {
                return false;
            }
            FtpWebRequest reqFTP;          
            // A non-ftp URI has already returned false above, so this cast to FtpWebRequest always
            // succeeds.
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(serverUri);

             reqFTP.Method = WebRequestMethods.Ftp.AppendFile;

            // As in the upload variant the file's bytes are sent unchanged; they are appended to
            // whatever the request URI names.
            byte[] fileContents = File.ReadAllBytes(fileName);
            reqFTP.ContentLength = fileContents.Length;



            reqFTP.Credentials = new NetworkCredential(ftpusername, ftppassword);

            Stream requestStream = reqFTP.GetRequestStream();

            requestStream.Write(fileContents, 0, fileContents.Length);
            requestStream.Close();

            // Returns true only after the server has answered. Any transfer failure throws from
            // here or from GetRequestStream.
            FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();

            Console.WriteLine("Append status: {0}", response.StatusDescription);

            response.Close();
            return true;
        }

        void Upload(string hostname, string ftpusername, string ftppassword, string ftpdir,
            string filename)
        {

            FileInfo fileInf = new FileInfo(filename);
            string uri = "ftp://" + hostname + "/" + ftpdir + "/" + fileInf.Name;

            // The target URI is shown in a modal message box before connecting, so the upload
            // waits for the user.
            System.Windows.Forms.MessageBox.Show(uri);

            FtpWebRequest reqFTP;
           
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(uri));
            reqFTP.Credentials = new NetworkCredential(ftpusername, ftppassword);
            reqFTP.KeepAlive = false;
            reqFTP.Method = WebRequestMethods.Ftp.UploadFile;
            reqFTP.UseBinary = true;
            // ContentLength is taken from the file's size on disk before it is opened.
            reqFTP.ContentLength = fileInf.Length;
            int buffLength = 2048;
            byte[] buff = new byte[buffLength];
            int contentLen;
            using (FileStream fs = fileInf.OpenRead())
            try
            {
                Stream strm = reqFTP.GetRequestStream();
                // The loop ends when Read returns 0, which happens only at end of file. Each Write
                // sends exactly the bytes just read.
                contentLen = fs.Read(buff, 0, buffLength);
                while (contentLen != 0)
                {
                    strm.Write(buff, 0, contentLen);
                    contentLen = fs.Read(buff, 0, buffLength);
                }
                strm.Close();
                fs.Close();
            }
            catch (System.Exception ex)
            {
                // The error is shown to the user and then rethrown, so callers still see the
                // original exception.
                MessageBox.Show(ex.Message, "Upload Error");
                throw;
            }

        }

        /**
        * This method retrieves the coordinates of the points of a given polyline
        * Splines, Lines and Faces are also supported
        * All points are retrived back to LISP
        * <returns>ResultBuffer representing the point coordinates</returns>
        */
        [LispFunction("PL_plist")]
        public static ResultBuffer getpointlist(ResultBuffer rb)
        {
            // The active document supplies both the editor used for prompting and the database the
            // entity is read from.
            Document AcDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor AcEd = AcDoc.Editor;
            try
            {
                // A null buffer is treated as no arguments, which makes the function prompt for a
                // selection.
                TypedValue[] arrInput = new TypedValue[0];
                if (rb != null)
                {
                    arrInput = rb.AsArray();
                }

                ResultBuffer retval = new ResultBuffer();

                Database db = AcDoc.Database;
                ObjectId entId = ObjectId.Null;
                bool bHasEntId = false;
                if (arrInput.Length == 0)
                {
                    // If the user cancels or picks nothing, bHasEntId stays false and the empty
                    // buffer is returned.
                    PromptEntityResult per = AcEd.GetEntity("Select a polyline");
                    if (per.Status == PromptStatus.OK)
                    {
                        entId = per.ObjectId;
                        bHasEntId = true;
                    }
                }
                else
                {
                    // The first argument must be an entity name. Anything else fails this cast and
                    // is reported through the catch below.
                    entId = (ObjectId)arrInput[0].Value;
                    bHasEntId = true;
                }
                if (bHasEntId)
                {
                    // Points are collected inside a read-only transaction. It is committed even
                    // though nothing is modified.
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        DBObject dbobj = trans.GetObject(entId, OpenMode.ForRead);
                        // Only the first matching type applies. An entity of any other type
                        // commits and returns the empty buffer.
                        if (dbobj is Polyline)
                        {
                            Polyline pl = (Polyline)dbobj;
                            int nVertices = pl.NumberOfVertices;
                            retval.Add(new TypedValue((int)LispDataType.ListBegin));
                            for (int i = 0; i < nVertices; i++)
                            {
                                // Lightweight polyline vertices come back as 3D points in index
                                // order, 0 to NumberOfVertices - 1.
                                Point3d pt = pl.GetPoint3dAt(i);
                                retval.Add(new TypedValue((int)LispDataType.Point3d, pt));
                            }
                            retval.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        else if (dbobj is Polyline2d)
                        {
                            // Old-style 2D polylines store vertices as separate objects, so each
                            // vertex ID is opened in the same transaction to read its position.
                            Polyline2d pl = (Polyline2d)dbobj;
                            retval.Add(new TypedValue((int)LispDataType.ListBegin));
                            foreach (ObjectId vertexId in pl)
                            {
                                Vertex2d vertex = (Vertex2d)trans.GetObject(vertexId, OpenMode.ForRead);
                                retval.Add(new TypedValue((int)LispDataType.Point3d, vertex.Position));
                            }
                            retval.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        else if (dbobj is Polyline3d)
                        {
                            // 3D polylines are walked the same way, with each vertex object read
                            // for its Position.
                            Polyline3d pl = (Polyline3d)dbobj;
                            retval.Add(new TypedValue((int)LispDataType.ListBegin));
                            foreach (ObjectId vertexId in pl)
                            {
                                PolylineVertex3d vertex = (PolylineVertex3d)trans.GetObject(vertexId, OpenMode.ForRead);
                                retval.Add(new TypedValue((int)LispDataType.Point3d, vertex.Position));
                            }
                            retval.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        else if (dbobj is Line)
                        {
                            // A line yields exactly two points, start then end.
                            Line line = (Line)dbobj;
                            retval.Add(new TypedValue((int)LispDataType.ListBegin));
                            retval.Add(new TypedValue((int)LispDataType.Point3d, line.StartPoint));
                            retval.Add(new TypedValue((int)LispDataType.Point3d, line.EndPoint));
                            retval.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        else if (dbobj is Face)
                        {
                            // Three vertices are always read. The fourth is added only if
                            // GetVertexAt(3) succeeds, and any exception there leaves a
                            // three-point list.
                            Face face = (Face)dbobj;
                            retval.Add(new TypedValue((int)LispDataType.ListBegin));
                            retval.Add(new TypedValue((int)LispDataType.Point3d, face.GetVertexAt(0)));
                            retval.Add(new TypedValue((int)LispDataType.Point3d, face.GetVertexAt(1)));
                            retval.Add(new TypedValue((int)LispDataType.Point3d, face.GetVertexAt(2)));
                            try {
                                retval.Add(new TypedValue((int)LispDataType.Point3d, face.GetVertexAt(3)));
                            } catch (System.Exception msg) {
                            }
                            retval.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        else if (dbobj is Spline)
                        {
                            // A spline yields its control points, which generally lie off the
                            // curve, rather than points on the curve or its fit points.
                            Spline sp = (Spline)dbobj;
                            retval.Add(new TypedValue((int)LispDataType.ListBegin));
                            for (int i = 0; i < sp.NumControlPoints; i++)
                            {
                                retval.Add(new TypedValue((int)LispDataType.Point3d, sp.GetControlPointAt(i)));
                            }
                            retval.Add(new TypedValue((int)LispDataType.ListEnd));
                        }
                        trans.Commit();

                    }
                }
                // The buffer holds one list of points, or is empty when there was nothing to read
                // or the type was unsupported.
                return retval;
            }
            catch (System.Exception ex2)
            {
                // The message and stack trace go to the command line, and null is returned to the
                // Lisp caller.
                AcEd.WriteMessage("\nError: " + ex2.Message + " " + ex2.StackTrace);
                return null;
            }
       
        }
    }




}
