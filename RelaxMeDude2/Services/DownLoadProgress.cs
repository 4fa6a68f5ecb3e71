/*
 * Wraps a stream so that each read reports the running total of bytes read to an ICallBackService.
 * Reads go to the wrapped stream, while the inherited memory buffer only receives writes.
 */
using RelaxMeDude2.Interfaces;
using System.IO;

namespace RelaxMeDude2.Services
{ 
    public class DownLoadProgress : MemoryStream
    {
        public  Stream stream;
        ICallBackService callBack;
        public DownLoadProgress(Stream s, ICallBackService service)
        {
            stream = s;
            this.callBack = service;
        }
        long OffSet;
        /// <summary>
        /// Adds the count returned to OffSet and reports it, even after a zero-byte read: reads of
        /// 4096 and then 1000 bytes report 4096 and then 5096.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            var d = stream.Read(buffer, offset, count);
            OffSet += d;
            callBack.OnProgressChanged(OffSet);
            return d;
        }
        /// <summary>
        /// Disposing leaves the wrapped stream open for its owner.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        public override int ReadByte()
        {
            var d = stream.ReadByte();
            if (d != -1)
                OffSet++;
            callBack.OnProgressChanged(OffSet);
            return d;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            base.Write(buffer, offset, count);
            stream.Write(buffer, offset, count);
        }
    }
   
}
