/*
 * A Nancy response that writes raw bytes to the output stream, with the content type defaulting to
 * application/octet-stream. One constructor writes a whole array. The other copies a file stream
 * from its current position in 1 MiB chunks until Read returns 0.
 */
using System.IO;
using Nancy;

namespace RalmeNex.Services
{
    public class ByteArrayResponse : Response
    {
        public ByteArrayResponse(byte[] body, string contentType = null) {
            ContentType = contentType ?? "application/octet-stream";

            Contents = stream => {
                // Disposing the BinaryWriter also closes the response stream it wraps.
                using (var writer = new BinaryWriter(stream)) {
                    writer.Write(body);
                }
            };
        }

        public ByteArrayResponse(FileStream body, string contentType = null)
        {
            ContentType = contentType ?? "application/octet-stream";

            Contents = stream => {
                using (var writer = new BinaryWriter(stream)) {
                    int c;
                    var buffer = new byte[1048576];
                    while ((c = body.Read(buffer, 0, buffer.Length)) > 0) {
                        writer.Write(buffer, 0, c);
                    }
                }
            };
        }
    }
}
