/*
 * Decodes voice packets in sequence-number order on a fixed timer, buffering arrivals so that
 * playback can absorb uneven network timing. AddPacket stores packets in a concurrent dictionary
 * keyed by sequence number. Each timer tick runs HandleJitterBufferEvent, which pulls one frame
 * through GetNextFrame, decodes it with the supplied delegate and hands the bytes to
 * DataAvailable. The target depth grows by 2 when data is late or the buffer fills and shrinks by
 * 2 after long quiet stretches, within a floor and a ceiling. AddPacket and the timer tick share
 * the flag fields; the tick needs Start to be called first.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Dratavo.Logging;
using NorsaRex.Contracts;

namespace Dratavo.Radium.Voice.Net
{
    /// <summary>
    /// Holds playback state across calls, so one instance serves one stream.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "This class needs to interact with many objects.")]
    public class JitterBuffer
    {
        private readonly LogCategory logger;

        private readonly DelegateDecodePacket opusDecodePacket;
        private readonly object sender;

        /// <summary>
        /// Ceiling for growth of MinimumBufferSize; the constructor replaces the default of 16.
        /// </summary>
        private readonly uint MaximimumBufferSize = 16;
        /// <summary>
        /// Current target depth, changed only in steps of 2. Refilling waits for half of it, and
        /// AddPacket drops arrivals once the buffer already holds more than it.
        /// </summary>
        private uint MinimumBufferSize = 4;
        /// <summary>
        /// Floor for shrinking. OnJitterBufferExpanded can raise it and nothing shown lowers it, so
        /// after growth the buffer can shrink back by at most one step.
        /// </summary>
        private uint MinimumBufferSizeMinimum = 4;
        /// <summary>
        /// Tick period; each tick consumes at most one packet.
        /// </summary>
        private readonly uint TimerIntervalInMilliseconds = 40;
        /// <summary>
        /// Counts frames handed to the decoder, including concealment frames; used for the Dispose
        /// summary and to force the missing-packet check on the first two frames.
        /// </summary>
        private ulong totalFrames;
        private ulong severeLatencyFrames;
        private readonly EventTimer bufferTimer = new EventTimer();
        private readonly ConcurrentDictionary<uint, TransmitNotification> bufferedPackets = new ConcurrentDictionary<uint, TransmitNotification>();
        /// <summary>
        /// True while playback waits for the buffer to refill, at start or after the buffer ran
        /// empty.
        /// </summary>
        private bool InitialBuffering = true;
        /// <summary>
        /// Set when an arrival overflowed; every later arrival is dropped until GetNextFrame drains
        /// the buffer to half the target depth or empties it.
        /// </summary>
        private bool HighWaterMarkReached;
        private bool DetectedMissingPackets;
        /// <summary>
        /// When true, the next played frame is taken as the lowest buffered sequence number,
        /// without any gap check.
        /// </summary>
        private bool ResyncSequenceNumber = true;
        private uint lastPlayedSequenceNumber;
        private bool TransmittingPerService;
        /// <summary>
        /// Set false by the first accepted packet and back to true on a tick when transmission is
        /// off or refilling is under way; it suppresses growth requests and underflow reports
        /// before audio is flowing.
        /// </summary>
        private bool FirstPacket = true;
        /// <summary>
        /// A growth blocks shrinking for this long.
        /// </summary>
        private readonly TimeSpan MinimumBufferGrowChangeDuration = TimeSpan.FromMinutes(2);
        /// <summary>
        /// Minimum spacing between shrink attempts, measured from BufferChangeTimer.
        /// </summary>
        private readonly TimeSpan MinimumBufferShrinkChangeDuration = TimeSpan.FromSeconds(10);
        private DateTime BufferChangeTimer = DateTime.UtcNow;
        private int bufferEnlargeEventCounter;
        private DateTime? LastBufferGrowChange;
        /// <summary>
        /// Minimum spacing between unforced growth requests.
        /// </summary>
        private readonly TimeSpan MinimumBufferGrowDetectDuration = TimeSpan.FromSeconds(2);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public JitterBuffer(object sender, uint initialSizeBufferSize, uint maxBufferSize, uint timerIntervalInMilliseconds, string logDescription, DelegateDecodePacket decodeDelegate)
        {
            logger = new LogCategory("Voice JitterBuffer " + logDescription)
            {
                DebugLevel = LogLevel.Trace,
                AlphaLevel = LogLevel.Debug,
                BetaLevel = LogLevel.Info,
            };

            // Below 2 the first shrink step of 2 would wrap the unsigned size around.
            if (initialSizeBufferSize < 2)
            {
                throw new Exception("Initial buffer size must be at least 2.");
            }
            opusDecodePacket = decodeDelegate;
            this.sender = sender;
            MinimumBufferSize = initialSizeBufferSize;
            MaximimumBufferSize = maxBufferSize;
            TimerIntervalInMilliseconds = timerIntervalInMilliseconds;
            InitialBuffering = true;
            BufferChangeTimer = DateTime.UtcNow;
            // Only wires the timer callback; no frames are produced until Start runs.
            Initialize();
        }

        public event DelegateDataAvailable DataAvailable;

        public event EventHandler Underflow;

        public event EventHandler Overflow;

        public event EventHandler Skip;

        public event EventHandler BufferGrow;

        public event EventHandler BufferShrink;

        public event EventHandler Interpolated;

        public int Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return bufferedPackets.Count; }
        }

        /// <summary>
        /// Reports the current target depth, not the ceiling.
        /// </summary>
        public uint Maximum
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return MinimumBufferSize; }
        }

        public uint IntervalInMilliseconds
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TimerIntervalInMilliseconds; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Initialize()
        {
            InitializeBufferTimer();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeBufferTimer()
        {
            bufferTimer.TimerTick += HandleJitterBufferEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            // Ticks then call HandleJitterBufferEvent every TimerIntervalInMilliseconds.
            bufferTimer.Start(TimerIntervalInMilliseconds, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            bufferTimer.Stop();
            // With no frames decoded this is 0/0, so the logged percentage is not a number rather
            // than an exception.
            double percent = (double)severeLatencyFrames / totalFrames;
            logger.Info("Decoded " + totalFrames + " frames with " + severeLatencyFrames + " severe latency issues (" + percent.ToString("P0") + ").", null);
        }

        /// <summary>
        /// Read on each tick and in GetNextFrame; while false, the tick resets FirstPacket, and an
        /// empty buffer after the current packet marks that packet as last.
        /// </summary>
        public bool IsTransmitting
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TransmittingPerService; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                TransmittingPerService = value;

                logger.Debug("Jitter buffer received transmitting notify, set value to " + value, null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This method needs the complexity it has.")]
        private void HandleJitterBufferEvent()
        {
            try
            {
                // Without a subscriber no frame is pulled, so buffered packets stay put and
                // playback state does not advance.
                if (DataAvailable == null)
                {
                    return;
                }

                var isTransmitting = IsTransmitting;
                // Captures whether playback was refilling when the tick began; the flag can change
                // inside GetNextFrame.
                var transmittingStateChanged = InitialBuffering;
                if (FirstPacket == false)
                {
                    if (isTransmitting == false || transmittingStateChanged)
                    {
                        FirstPacket = true;
                    }
                }

                byte[] decodedPacket = null;
                // A failure here leaves decodedPacket null, so the tick continues as if no frame
                // was available.
                try
                {
                    // get data to send
                    decodedPacket = GetNextFrame();
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error getting data from JB", null);
                }

                var targetAction = TargetAction.NoAction;
                string actionComment = null;
                if (decodedPacket != null)
                {
                    DataAvailable(this.sender, decodedPacket, decodedPacket.Length);

                    // Shrinking is only attempted after a frame whose expected packet was present.
                    if (DetectedMissingPackets == false)
                    {
                        targetAction = TargetAction.Condensate;
                    }
                }
                else if (FirstPacket == false && transmittingStateChanged == false)
                {
                    // No frame while audio should be flowing counts as late data and asks for an
                    // unforced growth.
                    actionComment = "with no valid data";
                    targetAction = TargetAction.Interpolate;
                }

                // This reason only reaches the log when the target is Interpolate; after a
                // delivered frame with a gap the target stays NoAction, so neither resizing runs.
                if (DetectedMissingPackets && FirstPacket == false)
                {
                    actionComment = "stop condensate, trigger catch up";
                }

                switch (targetAction)
                {
                    case TargetAction.Interpolate:
                        OnJitterBufferExpanded(actionComment, false);
                        break;
                    case TargetAction.Condensate:
                        ConstrictJitterBuffer();
                        break;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Error handling JB process", null);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConstrictJitterBuffer()
        {
            // Also returns nothing when the size sits below the floor; for example size 3 gives 3
            // - 2 = 1, under the floor of 4.
            if (MinimumBufferSize == MinimumBufferSizeMinimum)
            {
                return;
            }

            // Any growth, forced ones included, blocks shrinking for two minutes.
            if (LastBufferGrowChange.HasValue)
            {
                if (DateTime.UtcNow.Subtract(LastBufferGrowChange.Value) < MinimumBufferGrowChangeDuration)
                {
                    return;
                }
            }

            if (DateTime.UtcNow.Subtract(BufferChangeTimer) < MinimumBufferShrinkChangeDuration)
            {
                return;
            }

            // The 10-second window restarts even when the floor check below then refuses the step.
            BufferChangeTimer = DateTime.UtcNow;

            // Example: size 8 with floor 4 becomes 6; size 5 with floor 4 would give 3 and is
            // refused, so an odd gap of 1 never closes.
            uint newBufferSize = MinimumBufferSize - 2;

            if (newBufferSize < MinimumBufferSizeMinimum)
            {
                return;
            }

            logger.Info("First buffer condense to " + newBufferSize + ".", null);

            MinimumBufferSize = newBufferSize;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This method needs the complexity it has.")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnJitterBufferExpanded(string reason, bool force = false)
        {
            // Forced requests are bound by this ceiling too.
            if (MinimumBufferSize >= MaximimumBufferSize)
            {
                return;
            }

            // Only unforced requests, from the timer tick, must be at least two seconds apart.
            if (!force && LastBufferGrowChange.HasValue)
            {
                if (DateTime.UtcNow.Subtract(LastBufferGrowChange.Value) < MinimumBufferGrowDetectDuration)
                {
                    return;
                }
            }

            // On the first request the interval below is zero, so a first unforced request can
            // grow at once.
            if (LastBufferGrowChange == null)
            {
                LastBufferGrowChange = DateTime.UtcNow;
            }

            var timeInBetween = DateTime.UtcNow.Subtract(LastBufferGrowChange.Value);
            // Because the counter is reset to zero after each growth, the incremented value is at
            // least 1 in practice, so the unforced gate below depends on the interval.
            int enlargeCounter = Interlocked.Increment(ref bufferEnlargeEventCounter);
            
            // Recorded before the size checks, so a request refused below still restarts both the
            // two-second and the two-minute windows.
            LastBufferGrowChange = DateTime.UtcNow;

            // Example: size 14 with ceiling 16 becomes 16; size 15 would give 17 and is refused,
            // so the ceiling may not be reached.
            uint newMaximumBufferSize = MinimumBufferSize + 2;

            if (newMaximumBufferSize > MaximimumBufferSize)
            {
                return;
            }
            // force indicates an out of line error which should be freely allowed to
            // expand the buffer size within limits above.
            if ((!force && (enlargeCounter < 1 || timeInBetween.TotalMinutes >= 1)))
            {
                return;
            }

            // Unforced requests reach this point only when the previous recorded request was under
            // a minute earlier; forced ones always do.
            logger.Info("Increasing buffer size due to " + reason + ".  Size changed to " + newMaximumBufferSize + ".", null);
            MinimumBufferSize = newMaximumBufferSize;

            uint bufferCondense = newMaximumBufferSize - 2;
            // The floor trails the new size by 2: growth from 4 to 6 leaves it at 4, growth from 6
            // to 8 lifts it to 6.
            if (bufferCondense >= 4 && bufferCondense > MinimumBufferSizeMinimum)
            {                
                logger.Info("Increasing BufferCondensate size as well to " + bufferCondense + ".", null);
                MinimumBufferSizeMinimum = bufferCondense;
            }

            Interlocked.Exchange(ref bufferEnlargeEventCounter, 0);

            EventHandler handler = BufferGrow;
            if (handler != null)
            {
                handler.Invoke(this, null);
            }
        }

        /// <summary>
        /// Called for each arriving packet, from a different thread than the timer tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddPacket(TransmitNotification arrivingPacket)
        {
            // A number at or below the last played one is too late to play; since
            // lastPlayedSequenceNumber starts at 0, packet 0 is dropped before anything plays.
            try
            {
                // increasing latency should never occur by advancing forward
                // too many packets, it will just drop them and let the xbox quality service
                // handle higher latency issues.

                if (arrivingPacket.SequenceNumber <= lastPlayedSequenceNumber)
                {
                    logger.Warn("Received old packet.  Dropping " + arrivingPacket.SequenceNumber + ".  Last played packet: " + lastPlayedSequenceNumber, null);
                    return;
                }

                // The dictionary key is the sequence number, so a second copy would replace
                // nothing useful.
                if (bufferedPackets.ContainsKey(arrivingPacket.SequenceNumber))
                {
                    logger.Warn("Received duplicate packet.  Dropping " + arrivingPacket.SequenceNumber + ".  Last played packet: " + lastPlayedSequenceNumber, null);
                    return;
                }

                // if we already have reached the high water mark, drop the packet
                // until the buffer has drained again in between
                // each jitter buffer event
                if (HighWaterMarkReached)
                {
                    uint[] oldArray = bufferedPackets.Keys.ToArray();
                    // Each arrival dropped in the overflow state requests a forced growth, so
                    // repeated overflow pushes the size up by 2 per arrival until the ceiling.
                    OnJitterBufferExpanded("High wave mark reached (old forced expanded)", true);
                    logger.Warn("Jitter buffer received assume high wave reached.  Set value to " + bufferedPackets.Count + ".  Dropping.", new
                        {
                            ArrivingSequence = arrivingPacket.SequenceNumber,
                            LastPlayed = lastPlayedSequenceNumber,
                            oldKeys = oldArray,
                        });
                    return;
                }

                // NOTE: any time a packet arrives, we know that we should probably expand the buffer in some way,
                // because it may be that we're about to encounter a zero count on the buffered packets.  We want
                // to quickly move ahead with buffering some more packets.  If we expand here, and then do a forced 
                // expansion above, we'll probably immediately hit the zero count the jitter buffer wants duplicate
                // packets sent to correct for skipped packets.
                if (bufferedPackets.Count >= MinimumBufferSize)
                {
                    // A full buffer grows first, so the packet usually fits. Example: size 4 with
                    // ceiling 16 and 4 buffered becomes 6 and the packet is added.
                    OnJitterBufferExpanded("High wave mark reached (old forced expanded)", true);
                }

                // At the ceiling this admits one packet beyond the target, so the buffer can hold
                // MinimumBufferSize + 1 entries before the overflow branch runs.
                if(bufferedPackets.Count <= MinimumBufferSize)
                {
                    bufferedPackets.TryAdd(arrivingPacket.SequenceNumber, arrivingPacket);
                    // reset state for initial construction buffering.
                    if (FirstPacket)
                        FirstPacket = false;
                }
                else
                {
                    // The packet is dropped and later arrivals are dropped too until GetNextFrame
                    // clears HighWaterMarkReached.
                    EventHandler handler = Overflow;
                    if (handler != null)
                    {
                        handler.Invoke(this, null);
                    }

                    HighWaterMarkReached = true;

                    logger.Warn("Jitter buffer received inbound packet past maximum bufferSize.  Set value to " +
                    bufferedPackets.Count + ".  Dropping.", new
                        {
                            ArrivingSequence = arrivingPacket.SequenceNumber,
                            LastPlayed = lastPlayedSequenceNumber,
                        });
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Error adding packet to jb", null);
            }
        }
        /// <summary>
        /// Returns null to mean nothing to play this tick; otherwise returns whatever the decode
        /// delegate produces, real audio or a frame with no input data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] GetNextFrame()
        {
            // An empty buffer ends overflow mode and, when playback was under way, starts
            // refilling and forces a resync to whatever arrives next.
            if (bufferedPackets.Count == 0)
            {
                if (!FirstPacket)
                {
                    logger.Debug("Buffer was empty and we have already played packets.", null);
                }
                
                HighWaterMarkReached = false;

                // A zero lastPlayedSequenceNumber means nothing has played, so no underflow is
                // reported.
                if (lastPlayedSequenceNumber > 0 && InitialBuffering == false)
                {
                    InitialBuffering = true;
                    ResyncSequenceNumber = true;
                    // Only report underflow to the handler if we've played audio off the pipe.
                    if (!FirstPacket)
                    {
                        EventHandler handler = Underflow;
                        if (handler != null)
                        {
                            handler.Invoke(this, null);
                        }
                    }
                }
                
                return null;
            }

            // Integer division: target 6 clears the flag at 3 or fewer buffered packets.
            if(HighWaterMarkReached && bufferedPackets.Count <= MinimumBufferSize / 2)
            {
                HighWaterMarkReached = false;
            }

            // Initial buffer setup
            // -----------------------------
            // Don't play until we've re-buffered after an
            // underflow condition or on start of stream
            bool forceMissingPacketsCheck = false;
            // Refilling waits for half the target; with target 8, playback resumes once 4 packets
            // are buffered.
            if (InitialBuffering)
            {
                // refill start
                if (bufferedPackets.Count < MinimumBufferSize / 2)
                {
                    if (!FirstPacket)
                    {
                        logger.Debug("Stalling playback to allow buffer to reach 100 percent.", null);
                    }
                    return null;
                }

                InitialBuffering = false;

                // force to do missing packets check once after entering playing mode from refilling
                forceMissingPacketsCheck = true;
            }

            uint currentMinSequenceNumber = bufferedPackets.Keys.Min();

            // Setting one below the lowest key makes the increment below select that key, so the
            // first frame after a resync is always present.
            if (ResyncSequenceNumber)
            {
                lastPlayedSequenceNumber = currentMinSequenceNumber - 1;
                ResyncSequenceNumber = false;
                forceMissingPacketsCheck = true;
                logger.Debug("Jitter recieved first packet.  Setting initial sequence number to " + lastPlayedSequenceNumber, null);
            }
            else if (currentMinSequenceNumber - lastPlayedSequenceNumber > 4)
            {
                // skip missing packets, only skip if we lose more than 4 packets.
                var oldSeq = lastPlayedSequenceNumber;
                // Gaps above 4 are cut short. Example: last played 10 and lowest key 17 give 15
                // here, so 16 is expected, found missing and concealed, and 17 plays on the next
                // tick. A gap of exactly 4 (10 to 14) instead conceals 11, 12 and 13 one tick
                // each.
                lastPlayedSequenceNumber = currentMinSequenceNumber - 2;
                forceMissingPacketsCheck = true;
                logger.Warn("Skip jitter seqeunce number from " + oldSeq + " to " + (lastPlayedSequenceNumber + 1), null);
            }

            // The increment is kept even if no packet with this number exists, so playback moves
            // on by one per tick.
            UInt32 nextSequenceNumber = ++lastPlayedSequenceNumber;
            logger.Trace("Expecting packet number " + nextSequenceNumber, null);

            // A missing expected packet disables shrinking on this tick and counts as a severe
            // latency frame.
            if (!bufferedPackets.ContainsKey(nextSequenceNumber))
            {
                DetectedMissingPackets = true;
                // log severe latency frames
                severeLatencyFrames++;
                // Logs only every tenth such frame to limit output.
                if(severeLatencyFrames % 10 == 0)
                {
                    var orikeys = bufferedPackets.Keys.ToArray();
                    logger.Warn("Catching up but drop severe high latency audio buffer check", new
                        {
                            count = severeLatencyFrames,
                            bufferedsequence = orikeys,
                            sequence = nextSequenceNumber,
                        });
                }
                

                EventHandler handler = Skip;
                if (handler != null)
                {
                    handler.Invoke(this, null);
                }
            }
            else
            {
                DetectedMissingPackets = false;
            }

            TransmitNotification nextPacket = null;

            // Removes anything below the expected number, since AddPacket would now drop those
            // numbers anyway.
            uint[] nextPackets = bufferedPackets.Keys.Where(p => p < nextSequenceNumber).ToArray();
            if (nextPackets.Any())
            {
                logger.Warn("Jitter condensation cleared the following packets from the buffer.", new
                    {
                        DiscardedPackets = nextPackets,
                        EnqueuedTarget = nextSequenceNumber
                    });

                foreach (var packet in nextPackets)
                {
                    TransmitNotification x;
                    bufferedPackets.TryRemove(packet, out x);
                }
            }

            // Forces the check for the first two frames decoded (counts 0 and 1).
            if(totalFrames <= 1)
            {
                forceMissingPacketsCheck = true;
            }

            if (bufferedPackets.TryRemove(nextSequenceNumber, out nextPacket))
            {
                // Marks the final packet of a transmission when the buffer is now empty and the
                // sender is no longer transmitting.
                bool isLastPacketInBuffer = bufferedPackets.Count == 0 && !IsTransmitting;
                totalFrames++;
                // The fourth argument receives forceMissingPacketsCheck and the fifth receives
                // isLastPacketInBuffer.
                return opusDecodePacket(nextPacket.VoiceData, 0, nextPacket.VoiceData.Length, forceMissingPacketsCheck, isLastPacketInBuffer);
            }

            logger.Debug("Packet not in Jitter: " + nextSequenceNumber, null);
            // No packet for this number: the decoder is called with no data and Interpolated is
            // raised.
            EventHandler handler2 = Interpolated;
            if (handler2 != null)
            {
                handler2.Invoke(this, null);
            }

            totalFrames++;
            return opusDecodePacket(null, 0, 0, forceMissingPacketsCheck, false);
        }

        /// <summary>
        /// Chosen per tick by HandleJitterBufferEvent; NoAction leaves the target depth unchanged.
        /// </summary>
        private enum TargetAction
        {
            NoAction,
            Interpolate,
            Condensate
        }

        /// <summary>
        /// Receives each frame from HandleJitterBufferEvent, with length set to the array's length.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "MUST have both the List<T> to delegate signature to the out format.")]
        public delegate void DelegateDataAvailable(object sender, byte[] packet, int length);
        /// <summary>
        /// GetNextFrame calls this with a null buffer and zero length when it has no packet for the
        /// expected number.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "MUST have both the List<T> to delegate signature to the out format.")]
        public delegate byte[] DelegateDecodePacket(byte[] buffer, int start, int length, bool isLastPacket, bool isFirstPacket);
    }
}
