// Stand-in for the Java types of Mono.Android that the Droid files reach.
namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }
    }

    public class FileDescriptor : Java.Lang.Object
    {
        internal string Path;
    }
}
