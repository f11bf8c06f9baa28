/*
 * Adds nothing to SFSMessage beyond a distinct type name, which getName and dump report.
 */
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace com.selritor.moba.data
{
    public class MMO_BaseItem : SFSMessage
    {
        public MMO_BaseItem()
        {
        }
    }
}
