/*
 * Holds one player's input for the sync layer: movement and facing as fixed-point vectors, a flag
 * set of clicked buttons and a sender serial. Clone copies these into a pooled or new instance,
 * GetContentHashCode folds them with XOR, and the binary and JSON methods move them to and from
 * replay storage. Horizontal and Vertical live in memory only, because Clone, the hash and the
 * serializers all skip them. Serial is copied by Clone but is neither hashed nor serialized.
 */
using System;
using com.selritor.moba.entitys;
using DALRITRO.Basic;
using DALRITRO.Basic.Cache;
using DALRITRO.Basic.FileSystem;
using DALRITRO.Basic.Json;
using DALRITRO.Sync.Data;
using Assets.Target.Common.Controllers.Joystick;
using DALRITRO.Basic.FixNum;

namespace Assets.Target.Common.Controllers
{
    /// <summary>
    /// 游戏中缓存玩家输入数据
    /// </summary>
    public class GSGameInputPayload : DALRITRO.Sync.Data.InputData.AbsPayloadData
    {
        public float Horizontal { get; set; }
        public float Vertical { get; set; }
        /// <summary>
        /// 移动方向
        /// </summary>
        public FixVec2 MoveForward { get; set; }
        /// <summary>
        /// 朝向
        /// </summary>
        public FixVec2 FaceForward { get; set; }

        /// <summary>
        /// Bit flags, where a button counts as clicked when its bits are set.
        /// </summary>
        public InputButton ClickedButtons { get; set; }

        /// <summary>
        /// 输入事件发出方的序列
        /// </summary>
        public int Serial { get; set; }

        /// <summary>
        /// Uses HasFlag, so a combined button value reports Clicked only when all of its bits are
        /// set.
        /// </summary>
        public InputButtonState GetButtonState(InputButton button)
        {
            if (ClickedButtons.HasFlag(button))
            {
                return InputButtonState.Clicked;
            }
            return InputButtonState.None;
        }

        /// <summary>
        /// None clears the button's bits and Clicked sets them. Any other state value leaves the
        /// flags unchanged.
        /// </summary>
        public void SetButtonState(InputButton button, InputButtonState state)
        {
            switch (state)
            {
                case InputButtonState.None:
                    {
                        ClickedButtons &= ~button;
                    }
                    break;
                case InputButtonState.Clicked:
                    {
                        ClickedButtons |= button;
                    }
                    break;
            }
        }

        /// <summary>
        /// A shared instance for empty input. Its properties are settable, so changing them affects
        /// every reader of None.
        /// </summary>
        public static readonly GSGameInputPayload None = new GSGameInputPayload();

        /// <summary>
        /// Takes an instance from the cache when GetCache returns one, and allocates a new one
        /// otherwise.
        /// </summary>
        public override object Clone()
        {
            GSGameInputPayload result = null;
            var cache = GetCache();
            if (null != cache)
            {
                result = cache.CreateOrReuse<GSGameInputPayload>();
            }
            else
            {
                result = new GSGameInputPayload();
            }
            result.FaceForward = FaceForward;
            result.MoveForward = MoveForward;
            result.ClickedButtons = ClickedButtons;
            result.Serial = Serial;
            return result;
        }

        /// <summary>
        /// Clears only the buttons and the serial; both direction vectors keep their values.
        /// </summary>
        public override void Reset()
        {
            ClickedButtons = InputButton.None;
            Serial = 0;
        }

        /// <summary>
        /// XOR of the button flags and the four raw fixed-point components. For example, buttons 3
        /// with MoveForward raw (5, 0) and zero facing give 3 ^ 5 = 6.
        /// </summary>
        public override int GetContentHashCode()
        {
            var result = 0;
            result ^= (int)ClickedButtons;
            result ^= MoveForward.X.Raw;
            result ^= MoveForward.Y.Raw;
            result ^= FaceForward.X.Raw;
            result ^= FaceForward.Y.Raw;
            return result;
        }

        /// <summary>
        /// Reads five Int32 values in the order WriteBinary writes them: buttons, move X, move Y,
        /// face X, face Y. It returns false at the first failed read and keeps the fields already
        /// assigned. A vector is replaced only after both of its components have been read.
        /// </summary>
        public override bool ReadBinary(CompressedFileIO io)
        {
            var isSucceed = true;
            // 按键事件
            Int32 buttons = 0;
            isSucceed &= io.ReadInt32(out buttons);
            if (isSucceed == false)
            {
                return isSucceed;
            }
            ClickedButtons = (InputButton)buttons;

            // 行走方向
            Int32 moveX = 0;
            isSucceed &= io.ReadInt32(out moveX);
            if (isSucceed == false)
            {
                return isSucceed;
            }
            Int32 moveY = 0;
            isSucceed &= io.ReadInt32(out moveY);
            if (isSucceed == false)
            {
                return isSucceed;
            }
            MoveForward = new FixVec2(new Fix(moveX), new Fix(moveY));

            // 执行方向
            Int32 faceX = 0;
            isSucceed &= io.ReadInt32(out faceX);
            if (isSucceed == false)
            {
                return isSucceed;
            }
            Int32 faceY = 0;
            isSucceed &= io.ReadInt32(out faceY);
            if (isSucceed == false)
            {
                return isSucceed;
            }
            FaceForward = new FixVec2(new Fix(faceX), new Fix(faceY));
            return isSucceed;
        }

        /// <summary>
        /// Reads buttonclickstate, faceforward and moveforward in that order and returns true even
        /// when a key is missing. A missing key stops reading, so the fields after it keep their
        /// earlier values. Each direction arrives as one integer that
        /// FixHelper.DecodeNormalizedFixVec2 turns into a vector.
        /// </summary>
        public override bool ReadJson(JSONObject io)
        {
            var isSucceed = true;
            JSONObject buttonObject = io["buttonclickstate"];
            if (null == buttonObject)
            {
                return isSucceed;
            }
            // The value is read as a float and cast to int, so a stored 5 becomes button flags 5.
            ClickedButtons = (InputButton)((int)buttonObject.ValueAsFloat());
            JSONObject faceObject = io["faceforward"];
            if (null == faceObject)
            {
                return isSucceed;
            }
            FaceForward = FixHelper.DecodeNormalizedFixVec2((int)faceObject.ValueAsFloat());
            JSONObject moveObject = io["moveforward"];
            if (null == moveObject)
            {
                return isSucceed;
            }
            MoveForward = FixHelper.DecodeNormalizedFixVec2((int)moveObject.ValueAsFloat());
            return isSucceed;
        }

        /// <summary>
        /// Writes the five Int32 values that ReadBinary expects, in the same order. It returns
        /// false as soon as a write fails and does not write Horizontal, Vertical or Serial.
        /// </summary>
        public override bool WriteBinary(CompressedFileIO io)
        {
            var isSucceed = true;
            // 按键事件
            isSucceed &= io.WriteInt32((int)ClickedButtons);
            if (isSucceed == false)
            {
                return isSucceed;
            }
            // 行走方向
            isSucceed &= io.WriteInt32(MoveForward.X.Raw);
            if (isSucceed == false)
            {
                return isSucceed;
            }
            isSucceed &= io.WriteInt32(MoveForward.Y.Raw);
            if (isSucceed == false)
            {
                return isSucceed;
            }
            // 执行方向
            isSucceed &= io.WriteInt32(FaceForward.X.Raw);
            if (isSucceed == false)
            {
                return isSucceed;
            }
            isSucceed &= io.WriteInt32(FaceForward.Y.Raw);
            if (isSucceed == false)
            {
                return isSucceed;
            }
            return isSucceed;
        }
    }
}
