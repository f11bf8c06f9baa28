/*
 * Holds one player's input for a turn as a replaceable payload object plus a player ID. Binary,
 * JSON and hash work is forwarded to that payload. The payload's concrete type decides the layout,
 * so callers must set Payload before reading. With no payload, reads and writes touch nothing and
 * succeed.
 */
namespace DALRITRO.Sync.Data
{
    using Assets.Target.Common.Controllers;
    using DALRITRO.Basic.Cache;
    using DALRITRO.Basic.FileSystem;
    using DALRITRO.Basic.FixNum;
    using System;

    public sealed class InputData : RecycableObject, IContentVarifiable
    {
        /// <summary>
        /// Shared instance with no payload.
        /// </summary>
        public static readonly InputData None = new InputData();
        public AbsPayloadData Payload
        {
            get { return mPayload; }
            set
            {
                // Replacing the payload with a different object recycles the old one, so one
                // payload must not be held by two InputData instances. Assigning the same object
                // again does nothing.
                if (mPayload != value)
                {
                    if(mPayload != null)
                    {
                        mPayload.Recycle();
                    }
                    mPayload = value;
                }
            }
        }
        private AbsPayloadData mPayload = null;


        public InputData()
        {
        }

        public bool WriteBinary(CompressedFileIO io)
        {
            bool result = true;
            if (Payload != null)
            {
                result &= mPayload.WriteBinary(io);
                if (!result)
                    return false;
            }
            return result;
        }

        public bool ReadBinary(CompressedFileIO io)
        {
            bool result = true;
            if (mPayload != null)
            {
                result &= mPayload.ReadBinary(io);
                if (!result)
                    return false;
            }
            
            return result;
        }

        public bool ReadJson(Basic.Json.JSONObject io)
        {
            bool result = true;
            if (mPayload != null)
            {
                result &= mPayload.ReadJson(io);
                if (!result)
                    return false;
            }

            return result;
        }

        /// <summary>
        /// Neither serialized by WriteBinary nor part of the hash; TurnData writes the player ID as
        /// its own byte.
        /// </summary>
        public byte PlayerID { get; internal set; }
        //----------------------------------------------------------------------
        public override void Reset()
        {
            if (Payload != null)
            {
                Payload.Recycle();
                mPayload = null;
            }
        }
        //----------------------------------------------------------------------
        public void CopyTo(InputData target)
        {
            // The target gets a clone, and its setter recycles whatever payload the target held
            // before.
            target.Payload = Payload != null ? (AbsPayloadData)Payload.Clone() : null;
            target.PlayerID = this.PlayerID;
        }

        public int GetContentHashCode()
        {
            // Zero with no payload; otherwise 0 XOR h, which is just the payload's hash.
            int hash = 0;
            if (Payload != null)
            {
                hash ^= Payload.GetContentHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Each concrete payload supplies its own cloning, hashing and serialization.
        /// </summary>
        public abstract class AbsPayloadData : RecycableObject, IContentVarifiable, ICloneable
        {
            public abstract object Clone();
            public abstract int GetContentHashCode();
            public abstract bool WriteBinary(CompressedFileIO io);
            public abstract bool ReadBinary(CompressedFileIO io);
            public abstract bool ReadJson(Basic.Json.JSONObject io);

        }
    }
}
