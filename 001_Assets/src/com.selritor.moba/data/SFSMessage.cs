/*
 * Base for keyed messages: decode wraps a received object in a keyed reader and runs read, encode
 * runs write into a fresh keyed writer and returns that writer, and dump encodes again to print
 * the result under the class name.
 */
using System;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

namespace com.selritor.moba.data
{
    public class SFSMessage : AbsMessage
    {
        public System.Action<SFSMessage> respond = null;

        #region Implemented interface
        /// <summary>
        /// Decode from an ISFSObject
        /// </summary>
        /// <param name="val">Data.</param>
        public override void decode(object val)
        {
            // val must implement ISFSObject, or the cast throws.
            var reader = new SFSObject2EntityReader((ISFSObject)val);

            read(reader);
        }

        /// <summary>
        /// Sfs2X.Entities.Data.SFSObject
        /// </summary>
        /// <returns></returns>
        public override object encode()
        {
            var writer = new SFSEntity2ObjectWriter();

            write(writer);

            return writer;
        }

        public override string dump()
        {
            var obj = (SFSEntity2ObjectWriter)encode();

            return string.Format("[{0}]\n{1}", getName(), obj.GetDump());
        }
        #endregion
    }
}
