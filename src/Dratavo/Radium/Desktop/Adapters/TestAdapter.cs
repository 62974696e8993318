/*
 * Implements a test adapter whose methods hand their argument straight back to the caller,
 * covering primitives, Guid, TimeSpan, DateTime, an enum, jagged arrays, nested lists, two model
 * types, overloads and optional parameters. The echo methods all go through the private Echo
 * helper, which ignores its message and returns the value unchanged. TestRaiseEvent is the only
 * method with side effects: it fires TestEvent with the given arguments and then schedules a
 * second firing with a fixed payload. The class keeps no state besides the event's subscriber
 * list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Timers;

using Dratavo.Common.Extensions;
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Voice;

namespace Dratavo.Radium.Desktop.Adapters
{
    public class TestAdapter : ITestAdapter, IDesktopAdapter
    {
        /// <summary>
        /// Subscribers receive both the immediate event and the delayed event from TestRaiseEvent;
        /// with no subscribers, raising does nothing.
        /// </summary>
        public event EventHandler<TestEventArgs> TestEvent;

        /// <summary>
        /// Empty, so the adapter needs no setup before its methods are called.
        /// </summary>
        public void Initialize()
        {
        }
        #region ITestAdapter Members

        public void TestRaiseEvent( TestEventArgs e )
        {
            Echo( "TestAdapter.TestRaiseEvent`1()", e );
            // The caller's arguments are raised synchronously first, so handlers see them before
            // the delayed event.
            RaiseTestEvent( e );
            TestEventArgs newE = new TestEventArgs
            {
                String = "blah"
            };
            // After one second the second event is raised with String set to "blah"; the lambda
            // ignores its parameter t and captures newE.
            Dratavo.Common.Extensions.TaskEx.Delay(TimeSpan.FromSeconds(1), (t) => RaiseTestEvent( newE ), null);
        }
        public void RaiseTestEvent( TestEventArgs e )
        {
            // Copying the delegate to a local means an unsubscribe on another thread between the
            // null check and the call cannot leave a null delegate to invoke.
            EventHandler<TestEventArgs> handler = TestEvent;
            if( null != handler )
            {
                handler( this, e );
            }

        }

        public bool TestRoundTripCall( int testInt, string testString )
        {
            // Returns true whatever testInt and testString are.
            return true;
        }

        public void TestVoid()
        {
            // The type argument is given explicitly because there is no value to infer T from; the
            // null result is discarded.
            Echo<string>( "TestAdapter.TestVoid()" );
        }

        public bool TestBool( bool iBool )
        {
            return Echo( "TestAdapter.TestBool()={0}", iBool );
        }

        public byte TestByte( byte iByte )
        {
            return Echo( "TestAdapter.TestByte()={0}", iByte );
        }

        public short TestShort( short iShort )
        {
            return Echo( "TestAdapter.TestShort()={0}", iShort );
        }

        public int TestInt( int iInt )
        {
            return Echo( "TestAdapter.TestInt()={0}", iInt );
        }

        public long TestLong( long iLong )
        {
            return Echo( "TestAdapter.TestLong()={0}", iLong );
        }

        public float TestFloat( float iFloat )
        {
            return Echo( "TestAdapter.TestFloat()={0}", iFloat );
        }

        public double TestDouble( double iDouble )
        {
            return Echo( "TestAdapter.TestDouble()={0}", iDouble );
        }

        public string TestString( string iString )
        {
            return Echo( "TestAdapter.TestString()={0}", iString );
        }

        public Guid TestGuid( Guid iGuid )
        {
            return Echo( "TestAdapter.TestGuid()={0}", iGuid );
        }

        public TimeSpan TestTimeSpan( TimeSpan iTimeSpan )
        {
            return Echo( "TestAdapter.TestTimeSpan()={0}", iTimeSpan );
        }

        public DateTime TestDateTime( DateTime iDateTime )
        {
            return Echo( "TestAdapter.TestDateTime()={0}", iDateTime );
        }

        public EventLogEntryType TestEnum( EventLogEntryType iEnum )
        {
            return Echo( "TestAdapter.TestEnum()={0}", iEnum );
        }

        public int[] TestArray( int[] iArray )
        {
            return Echo( "TestAdapter.TestArray()", iArray );
        }

        public int[][] TestArray2D( int[][] iArray )
        {
            return Echo( "TestAdapter.TestArray2D()", iArray );
        }

        public List<int> TestList( List<int> iList )
        {
            return Echo( "TestAdapter.TestList()", iList );
        }

        public List<List<int>> TestList2D( List<List<int>> iList )
        {
            return Echo( "TestAdapter.TestList2D()", iList );
        }

        public TestModel TestModel( TestModel iModel )
        {
            return Echo( "TestAdapter.TestModel()={0}", iModel );
        }

        public TestModelNotImplementingIDesktopServiceModel TestAnyModel( TestModelNotImplementingIDesktopServiceModel iModel )
        {
            return Echo( "TestAdapter.TestAnyModel()={0}", iModel );
        }

        /// <summary>
        /// Overload resolution picks this method or the byte version from the argument's static
        /// type, so a bool literal lands here and a byte variable lands in the next method.
        /// </summary>
        public bool TestOverload( bool iBool )
        {
            return Echo( "TestAdapter.TestOverload()={0}", iBool );
        }

        public byte TestOverload( byte iByte )
        {
            return Echo( "TestAdapter.TestOverload()={0}", iByte );
        }

        public EventLogEntryType Test1Optional( bool iBool, EventLogEntryType iEnum = EventLogEntryType.FailureAudit )
        {
            // Only iEnum is echoed, so a call with just iBool returns FailureAudit; iBool itself
            // is never used.
            return Echo( "TestAdapter.Test1Optional()={0};{1}", iEnum );
        }

        public string Test2Optional( bool iBool, EventLogEntryType iEnum = EventLogEntryType.FailureAudit, string iString = "Hello" )
        {
            // Only iString is echoed, so Test2Optional(false) returns "Hello".
            return Echo( "TestAdapter.Test2Optional()={0}; {1}; {2}", iString );
        }


        #endregion

        /// <summary>
        /// The message is never formatted or written out; the value is returned as passed, and when
        /// it is omitted default(T) comes back, which is null for reference types.
        /// </summary>
        private static T Echo<T>( string message, T value = default(T) )
        {
            return value;
        }
    }
}
