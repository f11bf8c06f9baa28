/*
 * Counts sent and received messages, both overall and per message name, and records network delay.
 * Callers report events through SendMsg, RecieveMsg and UpdateDelay, and call Update with the
 * elapsed time. Once per CalcDuration seconds, the running totals move into the values that
 * SendStatistic and RecieveStatistic return, so readers see the last complete window. Per-name
 * details keep growing until Reset or ResetMessageDetail clears them.
 */
using System.Collections.Generic;
using DALRITRO.Basic.Statistic;
using UnityEngine;

namespace DALRITRO.Network 
{
	public class NetworkStatistic
	{
		protected float mTime=0f;
		protected float mLastCalcTime=0f;

		protected FloatCounter mSendMessageCounter = new FloatCounter (), mLastCalcSendMsgCounter=new FloatCounter();
		protected FloatCounter mRecieveMessageCounter = new FloatCounter (), mLastCalcRecieveMsgCounter=new FloatCounter();

		protected FloatCounter mNetworkDelayCounter = new FloatCounter ();

		public Dictionary<string, FloatCounter> mInDurationSendMsgCounter = new Dictionary<string, FloatCounter> (), mInDurationReceiveMsgCounter = new Dictionary<string, FloatCounter> ();

		/// <summary>
		/// When this is false, every method except UpdateDelay returns without doing anything. It
		/// defaults to true only in debug builds.
		/// </summary>
		public bool	Enabled = Debug.isDebugBuild;

		/// <summary>
		/// Because this field is static, one window length applies to every instance.
		/// </summary>
		public static float CalcDuration = 1;

		public FloatCounter SendStatistic {
			get { return mLastCalcSendMsgCounter; }
		}

		public FloatCounter RecieveStatistic
		{
			get{ return mLastCalcRecieveMsgCounter; }
		}

		public FloatCounter DelayStatistic {
			get{ return mNetworkDelayCounter; }
		}

		public Dictionary<string, FloatCounter> SendMessageDetails
		{
			get{ return mInDurationSendMsgCounter; }
		}

		public Dictionary<string, FloatCounter> RecieveMessageDetails
		{
			get{ return mInDurationReceiveMsgCounter; }
		}

		public void Reset()
		{
			if (Enabled == false)
				return;
			
			mSendMessageCounter.Reset ();
			mRecieveMessageCounter.Reset ();
			mLastCalcSendMsgCounter.Reset ();
			mLastCalcRecieveMsgCounter.Reset ();
			mTime = 0;
			mLastCalcTime = 0;

			mNetworkDelayCounter.Reset ();

			ResetMessageDetail ();
		}

		public void ResetMessageDetail()
		{
			if (Enabled == false)
				return;
			
			mInDurationSendMsgCounter.Clear ();
			mInDurationReceiveMsgCounter.Clear ();
		}

		public void SendMsg(string name)
		{
			if (Enabled == false)
				return;
		
			mSendMessageCounter.Input (1);

			FloatCounter counter = null;
			// The first message with a given name creates its counter, and later messages with
			// that name reuse it.
			if (mInDurationSendMsgCounter.TryGetValue (name, out counter) == false) {
				counter = new FloatCounter ();
				mInDurationSendMsgCounter.Add (name, counter);
			}

			if (counter != null) {
				counter.Input (1);
			}
		}

		public void RecieveMsg(string name)
		{
			if (Enabled == false)
				return;
			
			mRecieveMessageCounter.Input (1);

			FloatCounter counter=null;
			if (mInDurationReceiveMsgCounter.TryGetValue(name, out counter)==false) {
				counter = new FloatCounter ();
				mInDurationReceiveMsgCounter.Add (name, counter);
			}

			if (counter != null) {
				counter.Input (1);
			}

		}

		/// <summary>
		/// Records the delay whether or not Enabled is true.
		/// </summary>
		public void UpdateDelay(float delayTime)
		{
			mNetworkDelayCounter.Input (delayTime);
		}

		protected void doCalc()
		{
			if (Enabled== false)
				return;
			
			// Each snapshot is taken before its running counter is reset, so the finished window's
			// count is kept.
			mLastCalcSendMsgCounter = mSendMessageCounter.Snapshot ();
			mSendMessageCounter.Reset ();
			mLastCalcRecieveMsgCounter = mRecieveMessageCounter.Snapshot ();
			mRecieveMessageCounter.Reset ();
		}

		public void Update(float delta)
		{
			if (Enabled == false)
				return;
			
			mTime += delta;
			// The comparison is strict. With CalcDuration 1 and steps of 0.5, mTime reaches 0.5
			// and 1.0 without a calculation and triggers one at 1.5; the next comes once mTime
			// passes 2.5.
			if (mTime > mLastCalcTime + CalcDuration) {
				mLastCalcTime = mTime;
				doCalc ();
			}
		}
	}
}
