/*
 * Locates a parsed element in its source: URI, line, column and path.
 */
using System;

namespace PAT.BPEL.BPELParser.api
{
    public interface SourceLocation
    {
        Uri getURI();
        int getLineNo();
        int getColumnNo();
        String getPath();
    }
}
