/*
 * Sends files, strings or byte arrays to a URL as a single HTTP POST with a multipart/form-data
 * body. Each public method wraps its input in one UploadSpec and hands it to Upload, discarding
 * the response. Upload passes over the specs three times: it builds each part header, sums the
 * body length, then writes headers, contents and a closing boundary. The header text is stored on
 * each spec in the first pass and reused in the later two.
 */
using System;
using System.Net;
using System.IO;

namespace Velderen.Communications
{
    public class FileUpload
    {
        public static void UploadFile( string url, string filepath, string filename )
        {
            UploadSpec thisUpload = new UploadSpec( filepath, filename ); 

            HttpWebResponse response = Upload(url, null, null, thisUpload );
        }
        

        public static void UploadString( string url, string text )
        {
            UploadSpec thisUpload = new UploadSpec( null, "message.txt" ); 
            // Encoding.Unicode is UTF-16, so each char becomes two bytes: "hi" is sent as 4 bytes.
            // Setting Contents makes Upload send these bytes instead of opening a file.
            thisUpload.Contents = System.Text.Encoding.Unicode.GetBytes( text ); 

            HttpWebResponse response = Upload(url, null, null, thisUpload );
        }

        public static void UploadBytes(string url, byte[] bytes, string filename)
        {
            UploadSpec thisUpload = new UploadSpec(bytes, filename, filename); 

            HttpWebResponse response = Upload(url, null, null, thisUpload );
        }

        /// <summary>
        /// The params array allows several parts in one request, though each shown caller passes
        /// exactly one.
        /// </summary>
        private static HttpWebResponse Upload(string url, CookieContainer cookies, 
            CredentialCache credentials, params UploadSpec[] objects)
        {
            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;

            // Null cookies or credentials leave the request defaults unchanged. Every shown caller
            // passes null for both.
            if ( cookies != null ) req.CookieContainer = cookies;
            if ( credentials != null ) req.Credentials = credentials;
            
            // A GUID without hyphens gives a 32-character hex boundary that is unlikely to appear
            // inside the uploaded data.
            string boundary = Guid.NewGuid().ToString().Replace("-","");
            
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            req.Method = "POST";

            string newLine = "\r\n";
            long contentLength = 0;
            
            // This first pass stores each part header on its spec so the length pass and the write
            // pass use the same text.
            foreach( UploadSpec thisUpload in objects )
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                
                sb.Append( "--" + boundary + newLine);
                sb.Append(string.Format(
                    "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"{2}", 
                    thisUpload.FieldName, thisUpload.FileName,newLine));
                sb.Append("Content-Type: application/octet-stream" + newLine + newLine ); 

                thisUpload.header = sb.ToString();
            }
            
            // Trailer
            string trailer = string.Format ("--{0}--{1}", boundary, newLine);

            // Determine Content Length

            foreach( UploadSpec thisUpload in objects )
            {
                // ContentLength must be known before GetRequestStream is called. When Contents is
                // null, the data comes from the file named by FileName, and its length is read
                // from the open stream.
                if (thisUpload.Contents == null)
                {
                    using( FileStream lstream = new FileStream(thisUpload.FileName, FileMode.Open) )
                    {
                        contentLength = thisUpload.header.Length + lstream.Length;
                    }
                }
                else
                {
                    contentLength = thisUpload.header.Length + thisUpload.Contents.Length;
                }
                // Each part's content is followed by a CRLF before the next boundary or the
                // trailer.
                contentLength += newLine.Length;
            }

            contentLength += trailer.Length;            

            req.ContentLength = contentLength;

            using ( Stream requestStream = req.GetRequestStream() )
            {
                System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(requestStream);

                foreach( UploadSpec thisUpload in objects )
                {   
                    // Write the header for this upload section 
                    streamWriter.Write( thisUpload.header);
                    // The header goes through the writer's buffer, but the content is written
                    // straight to requestStream. Flushing first keeps the header ahead of the
                    // content bytes.
                    streamWriter.Flush();

                    // Write the uploaded content 
                    if ( thisUpload.Contents == null )
                    {    
                        using( FileStream lstream = new FileStream(thisUpload.FileName, FileMode.Open) )
                        {
                            // The file is copied in 1 KB chunks. The loop stops after Read returns
                            // 0, and that last Write sends zero bytes.
                            byte[] buffer = new byte[1024];
                            int prevRead = 0;

                            do
                            {
                                prevRead = lstream.Read(buffer, 0, buffer.Length);
                                requestStream.Write(buffer, 0, prevRead);
                            }
                            while ( prevRead > 0 ); 
                        }  
                    }
                    else
                    {
                        requestStream.Write(thisUpload.Contents, 0, thisUpload.Contents.Length );
                    }

                    streamWriter.Write( newLine ) ;
                    streamWriter.Flush();
                }

                // Write multipart/form-data end boundary                 
                streamWriter.Write(trailer);

                // Closing the writer flushes the trailer and also closes requestStream before the
                // using block disposes it.
                streamWriter.Close();
            }

            // The response is requested only after the whole body has been written.
            // Closed here, as no caller reads it: an open response keeps its connection from the next upload.
            HttpWebResponse response = req.GetResponse() as HttpWebResponse;
            response.Close();
            return response;
        }
    }
}
