/*
 * Declares a desktop adapter of test members for exercising the call path. Most members named Test
 * plus a type take one value of that type and return the same type. Together they cover
 * primitives, string, Guid, TimeSpan, DateTime, an enum, an array, a list and two model types. It
 * also has an event with a method that raises it, a round-trip call taking an int and a string,
 * and methods with one or two optional parameters.
 */
using Dratavo.Radium.Desktop.Framework;
using Dratavo.Radium.Desktop.Models.Voice;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Dratavo.Radium.Desktop.Adapters
{
    public interface ITestAdapter : IDesktopAdapter
    {
        event EventHandler<TestEventArgs> TestEvent;

        void TestRaiseEvent(TestEventArgs e);

        bool TestRoundTripCall(int testInt, string testString);

        void TestVoid();
        bool TestBool(bool iBool);
        byte TestByte(byte iByte);
        short TestShort(short iShort);
        int TestInt(int iInt);
        long TestLong(long iLong);
        float TestFloat(float iFloat);
        double TestDouble(double iDouble);
        string TestString(string iString);
        Guid TestGuid(Guid iGuid);
        TimeSpan TestTimeSpan(TimeSpan iTimeSpan);
        DateTime TestDateTime(DateTime iDateTime);
        EventLogEntryType TestEnum(EventLogEntryType iEnum);
        int[] TestArray(int[] iArray);
        List<int> TestList(List<int> iList);
        TestModel TestModel(TestModel iModel);
        TestModelNotImplementingIDesktopServiceModel TestAnyModel(TestModelNotImplementingIDesktopServiceModel iModel);
        bool TestOverload(bool iBool);
        /// <summary>
        /// The enum parameter defaults to EventLogEntryType.FailureAudit, so a call passing only
        /// iBool exercises the default-value path.
        /// </summary>
        EventLogEntryType Test1Optional(bool iBool, EventLogEntryType iEnum = EventLogEntryType.FailureAudit);
        /// <summary>
        /// Two trailing optionals default to FailureAudit and "Hello", so callers may omit the last
        /// one or both.
        /// </summary>
        string Test2Optional(bool iBool, EventLogEntryType iEnum = EventLogEntryType.FailureAudit, string iString = "Hello");
    }
}
