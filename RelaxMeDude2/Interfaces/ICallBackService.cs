/*
 * Receives the running count of bytes read, which DownLoadProgress reports after each read.
 */
namespace RelaxMeDude2.Interfaces
{
   public interface ICallBackService
    {
        void OnProgressChanged(long p);
    }
}
