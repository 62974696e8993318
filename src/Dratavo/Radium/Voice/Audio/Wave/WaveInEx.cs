/*
 * Records audio from a legacy wave-in capture device and hands each filled buffer to subscribers
 * through events. The constructor resolves the device number, checks the format, opens the device
 * with an event callback and allocates a ring of buffers. StartRecording runs CaptureThread on a
 * separate thread. That thread waits on the event, drains completed buffers in ring order,
 * re-queues them and stops on timeout, on error or when isCapturing is cleared. FinishCapture then
 * resets the device and reports the stop. A static flag blocks device enumeration while any
 * instance is capturing, and Dispose coordinates with the capture thread through
 * captureStoppedEvent.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace Dratavo.Radium.Voice.Audio.Wave
{
	public class WaveInEx : DratavoAudioManager.Common.Interfaces.IWaveIn, IDisposable, DratavoAudioManager.CoreAudio.Interfaces.IAudioDeviceConsumer
	{
		/// <summary>
		/// Starts as a generic category; the constructor replaces it with a category that includes
		/// the device title.
		/// </summary>
		private readonly Dratavo.Logging.LogCategory log = new Dratavo.Logging.LogCategory(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50152))
		{
			BetaLevel = Dratavo.Logging.LogLevel.Debug
		};

		/// <summary>
		/// Static, so it is shared by every instance. DeviceCount and GetCapabilities throw while
		/// it is set. It is set after the device starts and cleared in FinishCapture, or by Dispose
		/// when the capture thread does not stop in time.
		/// </summary>
		private static volatile bool captureInProgress;

		/// <summary>
		/// Serializes StartRecording against the disposed check in Dispose.
		/// </summary>
		private readonly Dratavo.Common.Threading.SmartLock syncLock = new Dratavo.Common.Threading.SmartLock(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50168), -1);

		private IntPtr waveInHandle;

		/// <summary>
		/// Written by the capture thread and read by callers and Dispose on other threads, hence
		/// volatile.
		/// </summary>
		private volatile bool isCapturing;

		private volatile bool isDisposed;

		/// <summary>
		/// Fixed-size ring; CaptureThread walks it by index and wraps at NumberOfBuffers.
		/// </summary>
		private readonly WaveInBufferEx[] buffers;

		/// <summary>
		/// Wraps the native event that the driver signals when a buffer completes; Dispose also
		/// sets it to wake a waiting capture thread.
		/// </summary>
		private readonly AutoResetEvent callbackEvent;

		/// <summary>
		/// Created only by Dispose when capture is running; FinishCapture sets it so Dispose can
		/// stop waiting.
		/// </summary>
		private ManualResetEvent captureStoppedEvent;

		private string deviceID;

		public string DeviceID
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.deviceID;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				this.deviceID = value;
			}
		}

		private DratavoAudioManager.Common.Structures.WaveFormat waveFormat;

		public DratavoAudioManager.Common.Structures.WaveFormat WaveFormat
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.waveFormat;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.waveFormat = value;
			}
		}

		private int bufferMilliseconds;

		public int BufferMilliseconds
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.bufferMilliseconds;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.bufferMilliseconds = value;
			}
		}

		private int numberOfBuffers;

		public int NumberOfBuffers
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.numberOfBuffers;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.numberOfBuffers = value;
			}
		}

		private int deviceNumber;

		public int DeviceNumber
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.deviceNumber;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				this.deviceNumber = value;
			}
		}

		/// <summary>
		/// Sets the reference time for the skew reported on the first completed buffer;
		/// StartRecording calls it before starting the thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ResetRecordingTime()
		{
			this.recordingStartTime = DateTime.UtcNow;
		}

		/// <summary>
		/// Time the first completed buffer was seen in a capture run; it is set again on every
		/// start.
		/// </summary>
		private DateTime? firstWriteTimestamp;

		public DateTime? FirstWriteTimestamp
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.firstWriteTimestamp;
			}
		}

		public event EventHandler<DratavoAudioManager.Common.WaveInEventArgs> DataAvailable;

		private DateTime recordingStartTime;

		public event EventHandler<DratavoAudioManager.Common.SkewCalcuatedEventArgs> SkewCalcuated;

		public event EventHandler<DratavoAudioManager.Common.SoundStoppedEventArgs> RecordingStopped;

		public event EventHandler<DratavoAudioManager.Common.CaptureStartedEventArgs> CaptureStarted;

		public bool IsCapturing
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.isCapturing;
			}
		}

		public bool DeviceIsActive
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.IsCapturing;
			}
		}

		/// <summary>
		/// Sticky: once a capture ends with an exception it stays true for the life of the
		/// instance.
		/// </summary>
		private bool deviceHasFaulted;

		public bool DeviceHasFaulted
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return this.deviceHasFaulted;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				this.deviceHasFaulted = value;
			}
		}

		/// <summary>
		/// The numberOfBuffers argument is not read; NumberOfBuffers is set to 4 below. Device
		/// lookup tries the driver interface string first, then the product name. If both fail, the
		/// errors are logged and DeviceNumber keeps its default of 0. DeviceCount throws while
		/// another instance is capturing, so construction fails in that state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public WaveInEx(DratavoAudioManager.Common.AudioDeviceInfo deviceInfo, DratavoAudioManager.Common.Structures.WaveFormat waveFormat, int latency, int numberOfBuffers)
		{
			if (WaveInEx.DeviceCount == 0)
			{
				throw new Exception(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50196));
			}
			Dratavo.Logging.LogCategory deviceLogCategory = new Dratavo.Logging.LogCategory(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50278) + deviceInfo.Title);
			deviceLogCategory.BetaLevel = Dratavo.Logging.LogLevel.Debug;
			this.log = deviceLogCategory;
			try
			{
				this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50296), new
				{
					deviceInfo
				});
				this.DeviceNumber = this.FindDeviceNumberById(deviceInfo);
			}
			catch (Exception exception)
			{
				this.log.Error(exception, arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50392), new
				{
					deviceInfo
				});
				try
				{
					this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50472), new
					{
						deviceInfo
					});
					this.DeviceNumber = WaveInEx.FindDeviceNumberByName(deviceInfo);
				}
				catch (Exception exception2)
				{
					this.log.Error(exception2, arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50572), new
					{
						deviceInfo
					});
				}
			}
			// Rejects the format before any handle is opened, so nothing has to be released on
			// this failure.
			if (!WaveInterop.WaveInEx.QueryFormat((IntPtr)this.DeviceNumber, waveFormat))
			{
				throw new Exception(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50718));
			}
			this.DeviceID = deviceInfo.DeviceID;
			this.WaveFormat = waveFormat;
			this.BufferMilliseconds = latency;
			this.NumberOfBuffers = 4;
			this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50828), null);
			// Win32 CreateEvent with auto-reset and initially signaled. A zero return means
			// creation failed.
			IntPtr eventHandle = WaveInterop.WaveInEx.CreateEvent(IntPtr.Zero, false, true, null);
			if (eventHandle == IntPtr.Zero)
			{
				throw new Exception(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(50892));
			}
			this.callbackEvent = new AutoResetEvent(false);
			this.callbackEvent.Close();
			GC.ReRegisterForFinalize(this.callbackEvent);
			// The SafeWaitHandle owns the native handle, so closing callbackEvent also closes the
			// event.
			this.callbackEvent.SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(eventHandle, true);
			this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51006), new
			{
				deviceNumber = this.DeviceNumber
			});
			// CallbackEvent makes the driver signal eventHandle whenever a buffer finishes.
			MmException.Try(WaveInterop.WaveInEx.Open(out this.waveInHandle, (IntPtr)this.DeviceNumber, this.WaveFormat, eventHandle, IntPtr.Zero, WaveInOutOpenFlags.CallbackEvent), arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51040));
			// Multiplying before dividing keeps sub-second latencies exact. Example: 15 ms at
			// 176400 bytes/s gives 2646 bytes. With BlockAlign 4, 2646 % 4 = 2, so the size is
			// trimmed to 2644 and no sample frame is split.
			int bufferSize = this.BufferMilliseconds * this.WaveFormat.AverageBytesPerSecond / 1000;
			if (bufferSize % this.WaveFormat.BlockAlign != 0)
			{
				bufferSize -= bufferSize % this.WaveFormat.BlockAlign;
			}
			this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51064), new
			{
				numberOfBuffers = this.NumberOfBuffers,
				bufferSize = bufferSize
			});
			this.buffers = new WaveInBufferEx[this.NumberOfBuffers];
			for (int i = 0; i < this.buffers.Length; i++)
			{
				this.buffers[i] = new WaveInBufferEx(i, this.waveInHandle, bufferSize);
			}
		}

		/// <summary>
		/// Only clears the flag. The capture thread sees it after the next completed buffer has
		/// been delivered and re-queued.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StopRecording()
		{
			this.isCapturing = false;
		}

		/// <summary>
		/// Runs on its own thread. Every exit path, including the returns inside the loop, passes
		/// through the finally block, so FinishCapture runs once per capture run.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void CaptureThread()
		{
			Exception captureException = null;
			int buffersAttempted = 0;
			DateTime? bufferTimeoutTimestamp = null;
			this.isCapturing = true;
			try
			{
				// Queues every buffer not already with the driver, so a restart after
				// StopRecording reuses the same buffers.
				WaveInBufferEx[] allBuffers = this.buffers;
				for (int i = 0; i < allBuffers.Length; i++)
				{
					WaveInBufferEx waveInBufferEx = allBuffers[i];
					if (!waveInBufferEx.IsInQueue)
					{
						waveInBufferEx.Reuse();
					}
				}
				int bufferIndex = 0;
				bool firstBuffer = true;
				this.log.Info(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51112), new
				{
					deviceId = this.DeviceID
				});
				MmException.Try(WaveInterop.WaveInEx.Start(this.waveInHandle), arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51150));
				// Set only after Start succeeds; from here, enumeration calls throw until
				// FinishCapture clears it.
				WaveInEx.captureInProgress = true;
				while (true)
				{
					// Waits up to 400 ms for a completion signal. On timeout the time is recorded
					// and the loop breaks, and the timestamp is passed on through
					// RecordingStopped.
					if (!this.callbackEvent.WaitOne(400))
					{
						bufferTimeoutTimestamp = new DateTime?(DateTime.UtcNow);
						this.log.Error(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51176), new
						{
							numBuffersAttempted = buffersAttempted,
							bufferDuration = 400
						});
						break;
					}
					// One auto-reset signal can stand for several finished buffers, so this drains
					// every consecutive completed buffer in ring order before waiting again.
					while (this.buffers[bufferIndex].IsDone)
					{
						if (firstBuffer)
						{
							this.LogAction(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51222));
							firstBuffer = false;
							this.firstWriteTimestamp = new DateTime?(DateTime.UtcNow);
							// Example: if the first buffer completes 140 ms after
							// recordingStartTime, the value reported is 140 − 40 = 100.
							int expectedStart = (int)this.firstWriteTimestamp.Value.Subtract(this.recordingStartTime).TotalMilliseconds - 40;
							if (this.SkewCalcuated != null)
							{
								this.SkewCalcuated(this, new DratavoAudioManager.Common.SkewCalcuatedEventArgs(expectedStart));
							}
						}
						buffersAttempted++;
						// Raised before each buffer's DataAvailable, not only the first.
						if (this.CaptureStarted != null)
						{
							this.CaptureStarted(this, new DratavoAudioManager.Common.CaptureStartedEventArgs());
						}
						this.RaiseDataAvailable(this.buffers[bufferIndex]);
						// Returns the buffer to the driver after subscribers have run, so handlers
						// must finish with the data before returning.
						MmResult mmResult = this.buffers[bufferIndex].Reuse();
						if (mmResult != MmResult.NoError)
						{
							bufferTimeoutTimestamp = new DateTime?(DateTime.UtcNow);
							this.log.Warn(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51280), new
							{
								result = mmResult
							});
							return;
						}
						// Checked only after a buffer is re-queued. A stop request therefore waits
						// for at least one more completion or for the 400 ms timeout.
						if (!this.isCapturing)
						{
							this.LogAction(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51356));
							return;
						}
						bufferIndex++;
						// Wraps the index so the ring is walked in the same order the buffers were
						// queued.
						if (bufferIndex == this.NumberOfBuffers)
						{
							bufferIndex = 0;
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.log.Error(ex, arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51428), new
				{
					deviceId = this.DeviceID
				});
				captureException = ex;
				return;
			}
			finally
			{
				try
				{
					this.FinishCapture(captureException, bufferTimeoutTimestamp);
				}
				catch (Exception exception2)
				{
					this.log.Error(exception2, arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51534), null);
				}
			}
		}

		/// <summary>
		/// Resets the device to return queued buffers. Full teardown (stop, buffer disposal, close)
		/// happens here only when Reset succeeded and Dispose has been called; otherwise the handle
		/// stays open for a later StartRecording. Flags are cleared before captureStoppedEvent is
		/// set, so Dispose resumes with consistent state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FinishCapture(Exception captureException, DateTime? bufferTimeoutTimestamp)
		{
			this.LogAction(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51566));
			this.LogAction(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51616));
			MmResult resetResult = WaveInterop.WaveInEx.Reset(this.waveInHandle);
			this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51656), new
			{
				result = resetResult
			});
			if (resetResult == MmResult.NoError && this.isDisposed)
			{
				this.LogAction(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51714));
				MmResult stopResult = WaveInterop.WaveInEx.Stop(this.waveInHandle);
				this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51756), new
				{
					result = stopResult
				});
				for (int i = 0; i < this.buffers.Length; i++)
				{
					try
					{
						this.buffers[i].Dispose();
					}
					catch (Exception exception)
					{
						this.log.Warn(exception, arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51816), null);
					}
				}
				this.LogAction(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51896));
				this.LogAction(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51944));
				MmResult closeResult = WaveInterop.WaveInEx.Close(this.waveInHandle);
				this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51982), new
				{
					result = closeResult
				});
			}
			this.isCapturing = false;
			WaveInEx.captureInProgress = false;
			if (this.captureStoppedEvent != null)
			{
				this.captureStoppedEvent.Set();
			}
			this.RaiseRecordingStopped(captureException, bufferTimeoutTimestamp);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LogAction(string actionMessage)
		{
			this.log.Debug(actionMessage, new
			{
				deviceId = this.DeviceID
			});
		}

		/// <summary>
		/// Marks the device faulted if an exception ended capture, then notifies with the device
		/// ID, the exception and any timeout time.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RaiseRecordingStopped(Exception captureException, DateTime? bufferTimeoutTimestamp)
		{
			this.DeviceHasFaulted = (this.DeviceHasFaulted || captureException != null);
			// Copies the handler to a local so an unsubscribe on another thread between the check
			// and the call cannot leave a null delegate.
			EventHandler<DratavoAudioManager.Common.SoundStoppedEventArgs> recordingStopped = this.RecordingStopped;
			if (recordingStopped != null)
			{
				recordingStopped(this, new DratavoAudioManager.Common.SoundStoppedEventArgs(this.DeviceID, captureException, bufferTimeoutTimestamp));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RaiseDataAvailable(WaveInBufferEx buffer)
		{
			EventHandler<DratavoAudioManager.Common.WaveInEventArgs> dataAvailable = this.DataAvailable;
			if (dataAvailable != null)
			{
				dataAvailable(this, new DratavoAudioManager.Common.WaveInEventArgs(buffer.Data, buffer.BytesRecorded));
			}
		}

		/// <summary>
		/// Throws if capture is already running. The actual start and the setting of isCapturing
		/// happen on the new thread, which runs at highest priority.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StartRecording()
		{
			using (this.syncLock.Enter(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52042), 403))
			{
				if (this.isCapturing)
				{
					throw new InvalidOperationException(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52188));
				}
				this.ResetRecordingTime();
				Dratavo.Common.Extensions.ThreadEx.TryRun(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52226), new Action(this.CaptureThread), System.Threading.ThreadPriority.Highest);
			}
		}

		/// <summary>
		/// Fallback lookup that returns the first device whose product name equals the title, or
		/// throws if none matches.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static int FindDeviceNumberByName(DratavoAudioManager.Common.AudioDeviceInfo deviceInfo)
		{
			int deviceCount = WaveInEx.DeviceCount;
			for (int i = 0; i < deviceCount; i++)
			{
				if (WaveInEx.GetCapabilities(i).ProductName.Equals(deviceInfo.Title))
				{
					return i;
				}
			}
			throw new Exception(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52256));
		}

		/// <summary>
		/// Compares each device's driver interface string with the requested ID. The first message
		/// call writes the string's byte size into sizePtr; the second fills a buffer of that size.
		/// The UTF-16 text (size / 2 chars) is split on ':' and its third part is compared with
		/// DeviceID. Errors on one device are logged and the next is tried; if none matches, it
		/// throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private int FindDeviceNumberById(DratavoAudioManager.Common.AudioDeviceInfo deviceInfo)
		{
			int deviceCount = WaveInEx.DeviceCount;
			this.log.Debug(string.Concat(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52310), WaveInEx.DeviceCount, arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52326)), null);
			IntPtr sizePtr = Marshal.AllocHGlobal(4);
			try
			{
				for (uint deviceIndex = 0u; deviceIndex < deviceCount; deviceIndex++)
				{
					try
					{
						WaveInCapabilities capabilities = WaveInEx.GetCapabilities((int)deviceIndex);
						this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52346), new
						{
							productName = capabilities.ProductName,
							productGuid = capabilities.ProductGuid
						});
						// Cleared before each query, so a driver that writes nothing leaves size
						// at 0 and the device is skipped.
						Marshal.WriteInt32(sizePtr, 0);
						WaveInterop.WaveInEx.Message(deviceIndex, 2063u, sizePtr, IntPtr.Zero);
						int size = Marshal.ReadInt32(sizePtr);
						if (size > 0)
						{
							IntPtr stringBuffer = Marshal.AllocHGlobal(size);
							WaveInterop.WaveInEx.Message(deviceIndex, 2062u, stringBuffer, new IntPtr(size));
							string driverString = Marshal.PtrToStringUni(stringBuffer, size / 2);
							Marshal.FreeHGlobal(stringBuffer);
							stringBuffer = IntPtr.Zero;
							this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52476), new
							{
								driverGuid = driverString
							});
							string[] parts = driverString.Split(new char[]
							{
								':'
							});
							if (parts.Length > 2 && parts[2].Equals(deviceInfo.DeviceID))
							{
								this.log.Debug(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52556), new
								{
									driverGuid = driverString,
									devNumber = deviceIndex
								});
								return (int)deviceIndex;
							}
						}
					}
					catch (Exception exception)
					{
						this.log.Warn(exception, arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52584), new
						{
							deviceNumber = deviceIndex
						});
					}
				}
			}
			finally
			{
				// Frees the size cell whether a match is returned, nothing matches or an exception
				// escapes.
				Marshal.FreeHGlobal(sizePtr);
			}
			throw new Exception(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52256));
		}

		/// <summary>
		/// Throws while any instance is capturing, because of the static flag.
		/// </summary>
		public static int DeviceCount
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (WaveInEx.captureInProgress)
				{
					throw new Exception(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52640));
				}
				return WaveInterop.WaveInEx.GetNumDevs();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static WaveInCapabilities GetCapabilities(int devNumber)
		{
			if (WaveInEx.captureInProgress)
			{
				throw new Exception(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52796));
			}
			WaveInCapabilities result = default(WaveInCapabilities);
			// The struct's marshalled size is passed so the native call knows how much it may
			// write.
			int size = Marshal.SizeOf(result);
			MmException.Try(WaveInterop.WaveInEx.GetCapabilities((IntPtr)devNumber, out result, size), arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52960));
			return result;
		}

		/// <summary>
		/// The disposed flag is set under the lock, so repeat calls return early. While capturing,
		/// it clears isCapturing, wakes the capture thread and waits up to 10 s for FinishCapture,
		/// which does the teardown because isDisposed is now set. On timeout it clears the static
		/// flag itself so enumeration is unblocked.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual void Dispose(bool disposing)
		{
			using (this.syncLock.Enter(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52042), 533))
			{
				if (this.isDisposed)
				{
					return;
				}
				this.isDisposed = true;
			}
			if (this.isCapturing)
			{
				this.captureStoppedEvent = new ManualResetEvent(false);
				this.isCapturing = false;
				if (this.callbackEvent != null)
				{
					this.callbackEvent.Set();
				}
				if (!this.captureStoppedEvent.WaitOne(10000))
				{
					WaveInEx.captureInProgress = false;
					this.log.Error(arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(52996), null);
				}
				this.waveInHandle = IntPtr.Zero;
			}
			else
			{
				WaveInterop.WaveInEx.Reset(this.waveInHandle);
				for (int i = 0; i < this.buffers.Length; i++)
				{
					try
					{
						this.buffers[i].Dispose();
					}
					catch (Exception exception)
					{
						this.log.Warn(exception, arThEnsgbyDUqibKgVO.a80idtsaqf79s4B35XE.CTqqlPPr1ST(51816), null);
					}
				}
				WaveInterop.WaveInEx.Close(this.waveInHandle);
				this.waveInHandle = IntPtr.Zero;
				if (this.callbackEvent != null)
				{
					this.callbackEvent.Close();
				}
				if (this.captureStoppedEvent != null)
				{
					this.captureStoppedEvent.Close();
				}
			}
		}

		/// <summary>Cleans up any resources</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
