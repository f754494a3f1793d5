/*
 * Declares FileOperationTickCallback, a delegate with no arguments and no result.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;

namespace aldeTor.Helpers
{
    public delegate void FileOperationTickCallback();
}
