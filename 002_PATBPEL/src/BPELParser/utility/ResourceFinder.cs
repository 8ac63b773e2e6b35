/*
 * Reads text resources, such as WSDL files, relative to two directories: one that incoming URIs
 * are made relative to, and one that the relative paths are then resolved against. openResource
 * returns the file's text or throws FileNotFound; the private helper returns null on any miss and
 * logs the reason.
 */
using System;
using PAT.BPEL.Utility;
using System.IO;
using log4net;
using log4net.Config;

namespace PAT.BPEL.BPELParser.utility
{
    public class ResourceFinder
    {

        private DirectoryInfo _relativeDir;
        private DirectoryInfo _absoluteDir;

        private ILog __log = LogManager.GetLogger(typeof(ResourceFinder));

        public ResourceFinder()
        {
            _absoluteDir = new DirectoryInfo("");
            _relativeDir = _absoluteDir;
        }
        /// <summary>
        /// Both directories must be non-null and must exist; otherwise IllegalArgumentException is
        /// thrown.
        /// </summary>
        public ResourceFinder(DirectoryInfo relativeDir, DirectoryInfo absoluteDir)
        {
            checkDir("relativeDir", relativeDir);
            checkDir("absoluteDir", absoluteDir);
            _relativeDir = relativeDir;
            _absoluteDir = absoluteDir;
        }

        private void checkDir(string arg, DirectoryInfo dir)
        {
            if (dir == null)
            {
                throw new IllegalArgumentException("Argument '" + arg + "' is null");
            }
            if (!dir.Exists)
            {
                throw new IllegalArgumentException("Directory does not exist: " + dir);
            }
        }
        public string openResource(Uri uri)
        {
            // Absolute URIs are first made relative to the absolute directory; relative ones pass
            // through unchanged.
            uri = relativize(uri);
            String result = openFileResource(uri);
            if (result != null)
            {
                return result;
            }
            throw new FileNotFound(String.Format("File Not Found for {0}", uri));
        }
        private string openFileResource(Uri uri)
        {
            Uri _absUri = BPELUtility.ToUri(_absoluteDir);
            if (__log.IsDebugEnabled)
                __log.Debug("openResource: uri=" + uri + " relativeDir=" + _relativeDir + " absoluteDir=" + _absoluteDir);
            // An absolute file URI that relativize left absolute is read directly; a read failure
            // is logged and gives null rather than an exception.
            if (uri.IsAbsoluteUri && uri.Scheme == "file")
            {
                try
                {
                    return BPELUtility.ReadTextFile(uri.AbsolutePath);
                }
                catch (Exception ex)
                {
                    __log.Debug("openResource: unable to open FileInfo URL " + uri + "; " + ex);
                    return null;
                }
            }
            Uri _relUri = new Uri(_relativeDir.FullName).MakeRelativeUri(uri);
            // A URI that stays absolute after being made relative to _relativeDir is accepted only
            // with the urn scheme; any other scheme is logged as fatal and yields null.
            if (_relUri.IsAbsoluteUri && !_relUri.Scheme.Equals("urn"))
            {
                __log.Fatal("openResource: invalid scheme (should be urn:)  " + uri);
                return null;
            }
            Uri _fileUri = new Uri(_absUri, _relUri);
            // A file URI is opened by its local path; any other result is used as a path string as
            // is.
            FileInfo f = new FileInfo(_fileUri.IsFile ? _fileUri.LocalPath : _fileUri.ToString());
            if (f.Exists)
            {
                return BPELUtility.ReadTextFile(f.FullName);
            }
            if (__log.IsDebugEnabled)
            {
                __log.Debug("fileNotFound: " + f);
            }
            return null;
        }
        public Uri getBaseResourceURI()
        {
            return BPELUtility.ToUri(_absoluteDir);
        }
        private Uri relativize(Uri u)
        {
            return u.IsAbsoluteUri ? BPELUtility.ToUri(_absoluteDir).MakeRelativeUri(u) : u;
        }

        /// <summary>
        /// The parent argument is not used; the child's original text is resolved against the
        /// absolute directory.
        /// </summary>
        public Uri resolve(Uri parent, Uri child)
        {
            return new Uri(BPELUtility.ToUri(_absoluteDir), child.OriginalString);
        }
    }
}
