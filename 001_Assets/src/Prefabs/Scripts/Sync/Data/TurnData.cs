/*
 * Holds one turn of lockstep input: the next logic frame ID, a random seed and per-player
 * InputData kept in an InputDataMap. WriteBinary and ReadBinary share one layout: 16-bit frame ID,
 * 32-bit seed and 16-bit input count. Then, for each input, a player-ID byte is followed by its
 * payload via BattleLogBinaryProcessor.handleInput. TurnID counts in the hash but is not part of
 * that layout. Both read methods take a GSGameInputPayload from the cache for each entry before
 * reading, because InputData reads nothing without a payload.
 */
namespace DALRITRO.Sync.Data
{
    using DALRITRO.Basic.Cache;
    using DALRITRO.Basic.FileSystem;
    using DALRITRO.Basic.FixNum;

    public sealed class TurnData : RecycableObject, IContentVarifiable
    {
        private short mTurnID = 0;
        private short mNextTurnLogicFrameID = 0;
        private int mRandSeed = 0;
        private InputDataMap mInputDataMap;
        public TurnData()
        {
            mInputDataMap = new InputDataMap();
        }

        public bool WriteBinary(CompressedFileIO io)
        {
            bool result = true;
            result &= io.WriteInt16(mNextTurnLogicFrameID);
            if (!result)
                return false;

            result &= io.WriteInt32(mRandSeed);
            if (!result)
                return false;

            short inputCount = (short)mInputDataMap.Count;
            result &= io.WriteInt16(inputCount);
            if (!result)
                return false;

            // Each key goes out as one byte just before its payload, matching the read loop. The
            // loop stops after the first failure.
            foreach (var inputPair in mInputDataMap)
            {
               result &= io.WriteByte(inputPair.Key);
                 result &= BattleLog.BattleLogBinaryProcessor.handleInput(io, inputPair.Value, BattleLog.StreamMode.Write);
                if (!result)
                    break;
            }

            return result;
        }

        public bool ReadJson(Basic.Json.JSONObject jsonData, ObjectCache cache)
        {
            bool result = true;
            

            // The JSON is expected to be an array of input objects, each with a playerid field.
            short inputCount = (short)jsonData.list.Count;
            
            for (int i = 0; i < inputCount;i++)
            {
                Basic.Json.JSONObject input = jsonData[i];
                var playerID = (byte)0;
                var playerIDObj = input["playerid"];
                if (playerIDObj != null)
                {
                    playerID = (byte)playerIDObj.ValueAsFloat();
                }
                else
                {
                    // An entry without playerid ends the loop; entries before it are kept and the
                    // result stays true.
                    break;
                }

                var inputData = mInputDataMap.EnsureGetDataByID(cache, playerID);
                // Assigning a new payload recycles any payload this InputData already held.
                inputData.Payload = cache.CreateOrReuse<Assets.Target.Common.Controllers.GSGameInputPayload>();

                result &= inputData.ReadJson(input);
                if (!result)
                    break;
            }

            return result;
        }

        public bool ReadBinary(CompressedFileIO io, ObjectCache cache)
        {
            bool result = true;
            result &= io.ReadInt16(out mNextTurnLogicFrameID);
            if (!result)
                return false;

            result &= io.ReadInt32(out mRandSeed);
            if (!result)
                return false;

            short inputCount = 0;
            result &= io.ReadInt16(out inputCount);
            if (!result)
                return false;

            // Neither read method clears the map first; Reset or Recycle does that.
            for (int i = 0; i < inputCount; ++i)
            {
                byte srcPlayerID = byte.MaxValue;
                result &= io.ReadByte(out srcPlayerID);
                if (!result)
                    break;

                var srcInputData = mInputDataMap.EnsureGetDataByID(cache, srcPlayerID);
                srcInputData.Payload = cache.CreateOrReuse<Assets.Target.Common.Controllers.GSGameInputPayload>();

                result &= BattleLog.BattleLogBinaryProcessor.handleInput(io, srcInputData, BattleLog.StreamMode.Read);
                if (!result)
                    break;
            }

            return result;
        }
        //----------------------------------------------------------------------
        #region Properties
        public short TurnID { get { return mTurnID; } set { mTurnID = value; } }
        public short NextTurnLogicFrameID { get { return mNextTurnLogicFrameID; } set { mNextTurnLogicFrameID = value; } }
        public int RandomSeed { get { return mRandSeed; } set { mRandSeed = value; } }
        public InputDataMap Inputs { get { return mInputDataMap; } }
        #endregion
        //----------------------------------------------------------------------

        public override void Recycle()
        {
            // Recycle and Reset both empty the input map, so a reused TurnData starts without
            // inputs.
            base.Recycle();
            Inputs.Clear();
        }

        public override void Reset()
        {
            Inputs.Clear();
        }

        public int GetContentHashCode()
        {
            // XOR of four parts, so term order doesn't matter. For example, TurnID 3, frame 5,
            // seed 0 and map hash 0 give 3 ^ 5 = 6. Shorts are sign-extended, so a TurnID of -1
            // flips every bit.
            int hashCode = 0;
            hashCode ^= mTurnID;
            hashCode ^= mNextTurnLogicFrameID;
            hashCode ^= mRandSeed;
            hashCode ^= mInputDataMap.GetContentHashCode();
            return hashCode;
        }
    }

}
