using System;
using System.IO;
using System.Net.Security;
using CefSharp;

namespace SoldaFen.Model.Twitch
{
    /// <summary>
    /// Filter for capturing Content response in a memory stream.
    /// </summary>
    public class MemoryStreamResponseFilter : IResponseFilter
    {
        private MemoryStream _memoryStream;
        /// <summary>
        /// Returns a copy of the captured bytes. Only usable between InitFilter and Dispose.
        /// </summary>
        public byte[] Data => _memoryStream.ToArray();

        #region IResponseFilter Methods
        bool IResponseFilter.InitFilter()
        {
            _memoryStream = new MemoryStream();

            return true;
        }
        void IDisposable.Dispose()
        {
            _memoryStream.Dispose();
            _memoryStream = null;
        }

        FilterStatus IResponseFilter.Filter(Stream dataIn, out long dataInRead, Stream dataOut, out long dataOutWritten)
        {
            if (dataIn == null)
            {
                dataInRead = 0;
                dataOutWritten = 0;

                //If dataIn is null then there's no more data to process
                return FilterStatus.Done;
            }

            // Claims the whole input as consumed unless it is larger than the output buffer.
            dataInRead = dataIn.Length;

            dataOutWritten = System.Math.Min(dataInRead, dataOut.Length);

            //Some responses might exceed that of the buffer size set by CefSharp.BrowserSubProcess.ResourceHandler.ReadResponse
            if (dataIn.Length > dataOut.Length)
            {
                //Read as many bytes as fit into dataOut
                var readBuffer = new byte[dataOut.Length];
                dataIn.Seek(0, SeekOrigin.Begin);
                dataIn.Read(readBuffer, 0, readBuffer.Length);

                //Write the buffer to dataOut
                dataOut.Write(readBuffer, 0, readBuffer.Length);
                // and capture it, so the captured content is whole once the last pass is done
                _memoryStream.Write(readBuffer, 0, readBuffer.Length);
                // Input that is not consumed is offered again on the next call. With 100 bytes in
                // and room for 64, 64 are read now and the other 36 later.
                dataInRead = dataOut.Length;
                dataOutWritten = dataOut.Length;

                //Read data in is partial
                return FilterStatus.NeedMoreData;
            }

            // Copying leaves dataIn at its end, hence the rewind below before capturing.
            dataIn.CopyTo(dataOut);

            //If dataIn is less then allowed size of dataOut, then only 1 pass is required
            //Copy all the bytes that we read into the memory stream; so we can read them again later
            dataIn.Position = 0;
            dataIn.CopyTo(_memoryStream);

            return FilterStatus.Done;
        }
        #endregion
    }
}
