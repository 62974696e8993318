/*
 * Wraps a System.Diagnostics.Process and adds queries made directly against Windows: exit
 * detection, exit code and times, main module path, command line, parent process, process bitness
 * and the PE timestamp of the executable file. Most queries open a fresh process handle by Id
 * through GetHandle, use it once and close it. The one handle kept between calls is the wait
 * handle held while exit events are enabled. HasExited caches exit state in fields and Refresh
 * clears it, and the Exited event is raised at most once until Close resets it, guarded by a lock.
 * The command line and the last image-path fallback are read from the target's process environment
 * block memory, using the WOW64 entry points when a 32-bit process runs on a 64-bit system.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using Dratavo.Common.Extensions;
using Dratavo.Common.Threading;
using Dratavo.Logging;
using Microsoft.Win32.SafeHandles;
using ProcessThread = System.Diagnostics.ProcessThread;

namespace Dratavo.Common
{
    /// <summary>
    /// Disposable and finalizable: Dispose runs Close once and suppresses the finalizer, while the
    /// finalizer calls Close directly.
    /// </summary>
    public sealed class ProcessEx : IDisposable
    {
        #region Constants, Structs, and Static Readonly

        /// <summary>
        /// Read once at type load; every bitness decision below combines it with
        /// Environment.Is64BitProcess.
        /// </summary>
        static readonly bool Is64BitOperatingSystem = Environment.Is64BitOperatingSystem;
        /// <summary>
        /// True from Windows major version 6 onward; when false, GetHandle swaps the limited-query
        /// right for the full query right.
        /// </summary>
        static readonly bool CanLimitedQuery = Environment.OSVersion.Version.Major >= 6;

        /// <summary>
        /// Starting capacity, in characters, of the buffer given to QueryFullProcessImageName; when
        /// that call fails, GetMainModuleFileName falls through to the memory read.
        /// </summary>
        const int MAX_PATH = 260;

        const int PROCESS_VM_READ = 0x00000010;
        const int PROCESS_QUERY_INFORMATION = 0x00000400;
        const int PROCESS_QUERY_LIMITED_INFORMATION = 0x00001000;
        const int SYNCHRONIZE = 0x00100000;

        const int ERROR_ACCESS_DENIED = 0x00000005;
        /// <summary>
        /// Returned by RtlNtStatusToDosError when a status has no Win32 mapping; CheckNtStatus then
        /// reports the raw status instead.
        /// </summary>
        const int ERROR_MR_MID_NOT_FOUND = 0x0000013d;

        /// <summary>
        /// Sized by the caller's pointer width: six IntPtr fields make 48 bytes in a 64-bit process
        /// and 24 in a 32-bit one, and QueryProcess checks this against the returned length.
        /// GetParentProcess reads Reserved3 as the parent's process id.
        /// </summary>
        struct PROCESS_BASIC_INFORMATION { public IntPtr Reserved1; public IntPtr PebBaseAddress; public IntPtr Reserved2a; public IntPtr Reserved2b; public IntPtr UniqueProcessId; public IntPtr Reserved3; }
        /// <summary>
        /// Same fields widened to long, so a 32-bit process can receive the 48-byte 64-bit layout
        /// from NtWow64QueryInformationProcess64.
        /// </summary>
        struct PROCESS_BASIC_INFORMATION_WOW64 { public long Reserved1; public long PebBaseAddress; public long Reserved2a; public long Reserved2b; public long UniqueProcessId; public long Reserved3; }
        /// <summary>
        /// Length counts bytes, not characters, which is why the readers fetch Length bytes and
        /// decode them as UTF-16.
        /// </summary>
        struct UNICODE_STRING { public ushort Length; public ushort MaximumLength; public IntPtr Buffer; }
        struct UNICODE_STRING64 { public ushort Length; public ushort MaximumLength; public long Buffer; }

        /// <summary>
        /// Exposes a raw process handle as a WaitHandle so it can be tested with WaitOne or
        /// registered with the thread pool; closing the wait handle closes the SafeWaitHandle it
        /// owns.
        /// </summary>
        sealed class ProcessWaitHandle : WaitHandle
        {
            public ProcessWaitHandle(SafeWaitHandle handle)
            {
                SafeWaitHandle = handle;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern SafeWaitHandle OpenProcess(int access, bool inherit, int processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool QueryFullProcessImageName(SafeWaitHandle hProcess, int dwFlags, [Out] StringBuilder lpExeName, ref int lpdwSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetExitCodeProcess(SafeWaitHandle processHandle, out int exitCode);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetProcessTimes(SafeWaitHandle hProcess, out long lpCreationTime, out long lpExitTime, out long lpKernelTime, out long lpUserTime);

        /// <summary>
        /// Snapshot of GetProcessTimes taken once at construction; the properties only convert.
        /// Creation and exit values are FILETIMEs turned into local DateTime values, and kernel and
        /// user times are 100-nanosecond units, which equal TimeSpan ticks.
        /// </summary>
        sealed class ProcessThreadTimes
        {
            public DateTime StartTime { get { return DateTime.FromFileTime(_creationTime); } }
            public DateTime ExitTime { get { return DateTime.FromFileTime(_exitTime); } }
            public TimeSpan PrivilegedProcessorTime { get { return new TimeSpan(_kernelTime); } }
            public TimeSpan UserProcessorTime { get { return new TimeSpan(_userTime); } }
            public TimeSpan TotalProcessorTime { get { return new TimeSpan(_kernelTime + _userTime); } }

            readonly long _creationTime, _exitTime, _kernelTime, _userTime;

            public ProcessThreadTimes(SafeWaitHandle hProcess)
            {
                // Throws with the last Win32 error when the call fails, so no snapshot exists with
                // unset values.
                if (!GetProcessTimes(hProcess, out _creationTime, out _exitTime, out _kernelTime, out _userTime))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool IsWow64Process(SafeWaitHandle hProcess, out bool wow64Process);

        [DllImport("ntdll.dll")]
        static extern int NtQueryInformationProcess(SafeWaitHandle hProcess, uint processInfoClass, out PROCESS_BASIC_INFORMATION processInfo, int cb, out int length);

        [DllImport("ntdll.dll")]
        static extern int NtWow64QueryInformationProcess64(SafeWaitHandle hProcess, uint processInfoClass, out PROCESS_BASIC_INFORMATION_WOW64 processInfo, int cb, out int length);

        /// <summary>
        /// AsAny lets one import accept either a boxed struct or an array as the output buffer.
        /// </summary>
        [DllImport("ntdll.dll")]
        static extern int NtReadVirtualMemory(SafeWaitHandle hProcess, IntPtr baseAddress, [Out] [MarshalAs(UnmanagedType.AsAny)] object lpBuffer, IntPtr dwSize, out IntPtr lpdwRead);

        /// <summary>
        /// Variant with 64-bit address and size, used from a 32-bit process to read a 64-bit
        /// target's memory.
        /// </summary>
        [DllImport("ntdll.dll")]
        static extern int NtWow64ReadVirtualMemory64(SafeWaitHandle hProcess, long baseAddress, [Out] [MarshalAs(UnmanagedType.AsAny)] object lpBuffer, long dwSize, out long lpdwRead);

        [DllImport("ntdll.dll")]
        static extern int RtlNtStatusToDosError(int ntStatus);

        #endregion

        readonly Process _process;
        /// <summary>
        /// Tracks what the caller asked for, while _watchingForExit tracks whether a thread-pool
        /// wait is actually registered.
        /// </summary>
        bool _enableRaisingEvents;
        bool _watchingForExit;
        /// <summary>
        /// Latched once a zero-timeout wait on the process handle succeeds, so later HasExited
        /// calls skip the wait and only read the exit code.
        /// </summary>
        bool _signaled;
        /// <summary>
        /// Set either when the handle is signaled or when no handle could be opened; in the second
        /// case _exitCode stays null and ExitCode throws.
        /// </summary>
        bool _exited;
        int? _exitCode;
        DateTime? _exitTime;
        /// <summary>
        /// Keeps Exited to one raise even when both HasExited and the thread-pool callback see the
        /// exit; Close resets it.
        /// </summary>
        bool _raisedOnExited;
        WaitHandle _waitHandle;
        RegisteredWaitHandle _registeredWaitHandle;
        bool _disposed;
        /// <summary>
        /// Zero until CacheTimeDateStamp stores a value; TimeDateStamp returns this field and never
        /// reads the file itself.
        /// </summary>
        private uint _timeDateStamp;
        /// <summary>
        /// Guards registration, unregistration and the once-only raise of Exited; each use is
        /// double-checked, with an unlocked test before taking the lock.
        /// </summary>
        readonly SmartLock _syncRoot = new SmartLock("ProcessExLock");
        string _mainModuleFileName;

        public int BasePriority { get { return _process.BasePriority; } }

        /// <summary>
        /// Turning this on registers a thread-pool wait on the process handle so Exited fires
        /// without polling; turning it off unregisters it. If registration throws, the stored flag
        /// keeps its old value.
        /// </summary>
        public bool EnableRaisingEvents
        {
            get { return _enableRaisingEvents; }
            set
            {
                if (value != _enableRaisingEvents)
                {
                    if (value) EnsureWatchingForExit();
                    else StopWatchingForExit();
                    _enableRaisingEvents = value;
                }
            }
        }

        public int ExitCode
        {
            get
            {
                // HasExited fills _exitCode as a side effect; when it concluded exit only because
                // no handle could be opened, there is no code to return.
                EnsureHasExited();
                if (!_exitCode.HasValue) throw new InvalidOperationException("No process handle");
                return _exitCode.Value;
            }
        }

        public DateTime ExitTime
        {
            get
            {
                // Cached after the first read until Refresh clears it; before exit the guard
                // throws instead of returning a time.
                if (!_exitTime.HasValue)
                {
                    EnsureHasExited();
                    _exitTime = GetProcessTimes().ExitTime;
                }
                return _exitTime.Value;
            }
        }

        public IntPtr Handle { get { return _process.Handle; } }
        public int HandleCount { get { return _process.HandleCount; } }

        /// <summary>
        /// Answers from cached state first, then asks the system. A limited-query handle that comes
        /// back invalid, for any reason, counts as exited. Otherwise a zero-millisecond wait on a
        /// second, synchronize-only handle tests whether the process is signaled, and only then is
        /// the exit code read. Any true result also raises Exited once. The cache holds until
        /// Refresh or Close.
        /// </summary>
        public bool HasExited
        {
            get
            {
                if (_exited) return true;
                using (var handle = GetHandle(PROCESS_QUERY_LIMITED_INFORMATION))
                {
                    if (handle.IsInvalid)
                    {
                        _exited = true;
                    }
                    else
                    {
                        if (!_signaled)
                        {
                            // The wait handle is disposed right after the test, closing its own
                            // process handle; only the signaled result is kept.
                            using (var waitHandle = GetWaitHandle()) _signaled = waitHandle.WaitOne(0, false);
                        }
                        if (_signaled)
                        {
                            int exitCode;
                            if (!GetExitCodeProcess(handle, out exitCode)) throw new Win32Exception(Marshal.GetLastWin32Error());
                            _exitCode = exitCode;
                            _exited = true;
                        }
                    }
                }
                if (_exited) RaiseOnExited();
                return _exited;
            }
        }

        public int Id { get { return _process.Id; } }
        public uint TimeDateStamp { get { return _timeDateStamp; } }
        public string MachineName { get { return _process.MachineName; } }
        public ProcessModule MainModule { get { return _process.MainModule; } }

        /// <summary>
        /// Lazily computed; a null result, which the memory-read path returns on access denied, is
        /// not cached, so the next read retries.
        /// </summary>
        public string MainModuleFileName => _mainModuleFileName ?? (_mainModuleFileName = GetMainModuleFileName());

        /// <summary>
        /// Tries sources in order: the managed main module, the process name,
        /// QueryFullProcessImageName, and finally the image path string read from the target's
        /// memory. Access denied ends the search with ProcessName or null, while other open
        /// failures throw Win32Exception.
        /// </summary>
        private string GetMainModuleFileName()
        {
            string mainModuleFileName = "";

            try
            {
                mainModuleFileName = MainModule.FileName;
                // A path with a directory is complete; a bare file name is kept only as a later
                // fallback. Any exception from MainModule is swallowed and leaves the empty
                // string.
                if (Path.GetDirectoryName(mainModuleFileName) != "")
                {
                    return mainModuleFileName;
                }
            }
            catch
            {
            }

            // Reached with a bare name, which is returned as is, or with the empty string when
            // MainModule failed.
            if (mainModuleFileName != "")
            {
                return mainModuleFileName;
            }

            // For Id 0 and for systems before major version 6 the handle-based lookups are skipped
            // and the short process name is returned.
            if (Id == 0 || Environment.OSVersion.Version.Major < 6)
            {
                return ProcessName;
            }

            using (var handle = GetHandle(PROCESS_QUERY_LIMITED_INFORMATION))
            {
                if (handle.IsInvalid)
                {
                    int error = Marshal.GetLastWin32Error();
                    if (error != ERROR_ACCESS_DENIED) throw new Win32Exception(error);
                    return ProcessName;
                }

                var moduleNameBuffer = new StringBuilder(MAX_PATH);
                // Passed by reference: on input the buffer capacity in characters, on success the
                // number of characters written.
                int moduleNameLength = moduleNameBuffer.Capacity;

                if (QueryFullProcessImageName(handle, 0, moduleNameBuffer, ref moduleNameLength))
                    return moduleNameBuffer.ToString();
            }

            // Reading remote memory needs PROCESS_VM_READ as well as the query right, so a new
            // handle with both is opened.
            using (var handle = GetHandle(PROCESS_QUERY_LIMITED_INFORMATION | PROCESS_VM_READ))
            {
                if (handle.IsInvalid)
                {
                    int error = Marshal.GetLastWin32Error();
                    if (error != ERROR_ACCESS_DENIED) throw new Win32Exception(error);
                    return null;
                }

                // Offsets follow the OS bitness, not this process's, because the WOW64 branch
                // reads 64-bit structures. On a 64-bit OS the pointer at PebBaseAddress + 0x20 is
                // followed, and the UNICODE_STRING at that pointer + 0x60 gives the length and
                // address of the text.
                int PEBAddressOffset = Is64BitOperatingSystem ? 0x20 : 0x10;
                int AddressToUnicodeStringOffset = Is64BitOperatingSystem ? 0x60 : 0x38;

                // A 32-bit process on a 64-bit OS cannot hold the target's 64-bit addresses in
                // IntPtr, so this branch uses the WOW64 query and the long-address reads.
                if (Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    var info = QueryProcess64(handle);
                    long PEBAddress = ReadMemory64<Int64>(handle, info.PebBaseAddress + PEBAddressOffset);
                    var infoStructure = ReadMemory64<UNICODE_STRING64>(handle, PEBAddress + AddressToUnicodeStringOffset);
                    // Length is in bytes; for example a Length of 40 reads 40 bytes, which decode
                    // to 20 UTF-16 characters.
                    byte[] bytesData = ReadMemory64<byte>(handle, infoStructure.Buffer, (int)infoStructure.Length);
                    return Encoding.Unicode.GetString(bytesData);
                }
                else
                {
                    var info = QueryProcess(handle);
                    IntPtr PEBAddress = ReadMemory<IntPtr>(handle, info.PebBaseAddress + PEBAddressOffset);
                    var infoStructure = ReadMemory<UNICODE_STRING>(handle, PEBAddress + AddressToUnicodeStringOffset);
                    byte[] bytesData = ReadMemory<byte>(handle, infoStructure.Buffer, (int)infoStructure.Length);
                    return Encoding.Unicode.GetString(bytesData);
                }
            }
        }

        /// <summary>
        /// Calls the uncached lookup directly. A null or nonexistent file name leaves the previous
        /// stamp, zero on a new object, and exceptions from the lookup are logged rather than
        /// thrown.
        /// </summary>
        public void CacheTimeDateStamp()
        {
            try
            {
                var fileName = GetMainModuleFileName();
                if (File.Exists(fileName))
                {
                    _timeDateStamp = GetTimeDateStamp(fileName);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Failed to get TimeDateStamp for ProcessEx object");
            }
        }

        public IntPtr MainWindowHandle { get { return _process.MainWindowHandle; } }
        public string MainWindowTitle { get { return _process.MainWindowTitle; } }
        public IntPtr MaxWorkingSet { get { return _process.MaxWorkingSet; } set { _process.MaxWorkingSet = value; } }
        public IntPtr MinWorkingSet { get { return _process.MinWorkingSet; } set { _process.MinWorkingSet = value; } }
        public ProcessModuleCollection Modules { get { return _process.Modules; } }
        public long NonpagedSystemMemorySize { get { return _process.NonpagedSystemMemorySize64; } }
        public long PagedMemorySize { get { return _process.PagedMemorySize64; } }
        public long PagedSystemMemorySize { get { return _process.PagedSystemMemorySize64; } }
        public long PeakPagedMemorySize { get { return _process.PeakPagedMemorySize64; } }
        public long PeakVirtualMemorySize64 { get { return _process.PeakVirtualMemorySize64; } }
        public long PeakWorkingSet { get { return _process.PeakWorkingSet64; } }
        public bool PriorityBoostEnabled { get { return _process.PriorityBoostEnabled; } set { _process.PriorityBoostEnabled = value; } }
        public ProcessPriorityClass PriorityClass { get { return _process.PriorityClass; } set { _process.PriorityClass = value; } }
        public long PrivateMemorySize64 { get { return _process.PrivateMemorySize64; } }

        /// <summary>
        /// Each time property opens a handle and takes a new snapshot, so values reflect the moment
        /// of the call; an invalid handle throws Win32Exception.
        /// </summary>
        public TimeSpan PrivilegedProcessorTime
        {
            get
            {
                return GetProcessTimes().PrivilegedProcessorTime;
            }
        }

        public string ProcessName
        {
            // Returns the empty string whenever the wrapped Process throws, such as after the
            // process has exited.
            get { try { return _process.ProcessName; } catch { return ""; } }
        }

        public IntPtr ProcessorAffinity { get { return _process.ProcessorAffinity; } set { _process.ProcessorAffinity = value; } }
        public bool Responding { get { return _process.Responding; } }
        public int SessionId { get { return _process.SessionId; } }
        public StreamReader StandardError { get { return _process.StandardError; } }
        public StreamWriter StandardInput { get { return _process.StandardInput; } }
        public StreamReader StandardOutput { get { return _process.StandardOutput; } }
        public ProcessStartInfo StartInfo { get { return _process.StartInfo; } set { _process.StartInfo = value; } }

        public DateTime StartTime { [DebuggerStepThrough] get { return GetProcessTimes().StartTime; } }

        public ISynchronizeInvoke SynchronizingObject { get { return _process.SynchronizingObject; } set { _process.SynchronizingObject = value; } }
        public ProcessThreadCollection Threads { get { return _process.Threads; } }
        public TimeSpan TotalProcessorTime { get { return GetProcessTimes().TotalProcessorTime; } }

        public TimeSpan UserProcessorTime
        {
            get
            {
                return GetProcessTimes().UserProcessorTime;
            }
        }

        public long VirtualMemorySize { get { return _process.VirtualMemorySize64; } }
        public long WorkingSet { get { return _process.WorkingSet64; } }
        /// <summary>
        /// Looked up again on each read and may be null.
        /// </summary>
        public ProcessEx Parent { get { return GetParentProcess(); } }

        public event DataReceivedEventHandler OutputDataReceived
        {
            add { _process.OutputDataReceived += value; }
            remove { _process.OutputDataReceived -= value; }
        }

        public event DataReceivedEventHandler ErrorDataReceived
        {
            add { _process.ErrorDataReceived += value; }
            remove { _process.ErrorDataReceived -= value; }
        }

        /// <summary>
        /// Raised by RaiseOnExited from HasExited or from the thread-pool callback, so it can fire
        /// on a pool thread unless SynchronizingObject marshals it.
        /// </summary>
        public event EventHandler Exited;

        public ProcessEx()
        {
            _process = new Process();
        }

        /// <summary>
        /// Takes over the given Process: Close and Dispose close and dispose it.
        /// </summary>
        public ProcessEx(Process process)
        {
            if (process == null)
                throw new ArgumentNullException("process");
            _process = process;
        }

        /// <summary>
        /// Runs even when the constructor threw on a null argument, which is why Close checks
        /// _process for null.
        /// </summary>
        ~ProcessEx()
        {
            Close();
        }

        /// <summary>
        /// Uses the native-width query and treats Reserved3 as the parent's id. Returns null when
        /// no handle opens, when that id is zero, or when looking it up throws, for example because
        /// the parent has already exited.
        /// </summary>
        ProcessEx GetParentProcess()
        {
            using (var handle = GetHandle(PROCESS_QUERY_LIMITED_INFORMATION | PROCESS_VM_READ))
            {
                if (handle.IsInvalid) return null;

                var info = QueryProcess(handle);

                if (info.Reserved3 == IntPtr.Zero)
                    return null;

                try
                {
                    return GetProcessById(Process.GetProcessById((int)info.Reserved3).Id);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public static void EnterDebugMode()
        {
            Process.EnterDebugMode();
        }

        /// <summary>
        /// Every static factory below wraps each returned Process in a new ProcessEx.
        /// </summary>
        public static ProcessEx GetCurrentProcess()
        {
            return Wrap(Process.GetCurrentProcess());
        }

        public static ProcessEx GetProcessById(int processId, string machineName = ".")
        {
            return Wrap(Process.GetProcessById(processId, machineName));
        }

        public static ProcessEx[] GetProcesses(string machineName = ".")
        {
            return Wrap(Process.GetProcesses(machineName));
        }

        public static ProcessEx[] GetProcessesByName(string processName, string machineName = ".")
        {
            return Wrap(Process.GetProcessesByName(processName, machineName));
        }

        public static void LeaveDebugMode()
        {
            Process.LeaveDebugMode();
        }

        public static ProcessEx Start(string fileName, string userName, SecureString password, string domain)
        {
            return Wrap(Process.Start(fileName, userName, password, domain));
        }

        public static ProcessEx Start(string fileName, string arguments, string userName, SecureString password, string domain)
        {
            return Wrap(Process.Start(fileName, arguments, userName, password, domain));
        }

        public static ProcessEx Start(string fileName)
        {
            return Wrap(Process.Start(fileName));
        }

        public static ProcessEx Start(string fileName, string arguments)
        {
            return Wrap(Process.Start(fileName, arguments));
        }

        public static ProcessEx Start(ProcessStartInfo startInfo)
        {
            return Wrap(Process.Start(startInfo));
        }

        /// <summary>
        /// Reads the linker timestamp from the PE header without loading the image.
        /// FileShare.ReadWrite allows opening files other processes hold open for writing. Any
        /// failure, including a short or non-PE file, is logged and yields 0.
        /// </summary>
        public static uint GetTimeDateStamp(string fileName)
        {
            try
            {
                uint peTimeStamp;
                using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var reader = new BinaryReader(fs))
                    {
                        // Offset 0x3C of a PE file holds the file offset of the PE signature; the
                        // timestamp sits 8 bytes past it, after the 4-byte signature and the
                        // 2-byte machine and section-count fields.
                        reader.BaseStream.Position = 0x3C;
                        long peOffset = reader.ReadUInt32();
                        reader.BaseStream.Position = peOffset + 8;
                        peTimeStamp = reader.ReadUInt32();
                    }
                }
                return peTimeStamp;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Failed to read PE TimeDateStamp from {fileName}");
            }
            return 0;
        }

        public void BeginErrorReadLine()
        {
            _process.BeginErrorReadLine();
        }

        public void BeginOutputReadLine()
        {
            _process.BeginOutputReadLine();
        }

        public void CancelErrorRead()
        {
            _process.CancelErrorRead();
        }

        public void CancelOutputRead()
        {
            _process.CancelOutputRead();
        }

        /// <summary>
        /// Stops any registered wait, clears the event flag and the cached exit state, then closes
        /// the wrapped Process.
        /// </summary>
        public void Close()
        {
            StopWatchingForExit();
            _enableRaisingEvents = false;
            _raisedOnExited = false;
            Refresh();
            // _process is null only when the constructor threw before assigning it and the
            // finalizer ran anyway.
            if (_process != null)
                _process.Close();
            else
            {
                Logger.Warn("ProcessEx null process terminating, avoided with null check.  See construction for " +
                            "probable cause.");
            }
        }

        public bool CloseMainWindow()
        {
            return _process.CloseMainWindow();
        }

        /// <summary>
        /// Close runs only on the first call; the wrapped Process is disposed on every call.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                Close();
                _disposed = true;
                GC.SuppressFinalize(this);
            }
            _process.Dispose();
        }

        public void Kill()
        {
            _process.Kill();
        }

        /// <summary>
        /// Clears cached exit state so the next HasExited, ExitCode or ExitTime asks the system
        /// again; the null-conditional call covers the finalizer path through Close.
        /// </summary>
        public void Refresh()
        {
            _signaled = false;
            _exited = false;
            _exitCode = null;
            _exitTime = null;
            _process?.Refresh();
        }

        public bool Start()
        {
            return _process.Start();
        }

        public override string ToString()
        {
            return _process.ToString();
        }

        public bool WaitForExit(int milliseconds)
        {
            return _process.WaitForExit(milliseconds);
        }

        public void WaitForExit()
        {
            // -1 makes the wrapped Process wait with no timeout.
            WaitForExit(-1);
        }

        public bool WaitForInputIdle(int milliseconds)
        {
            return _process.WaitForInputIdle(milliseconds);
        }

        public bool WaitForInputIdle()
        {
            return _process.WaitForInputIdle();
        }

        /// <summary>
        /// Returns 32 on a 32-bit OS without opening a handle, 0 when access to the process is
        /// denied, and otherwise 64 or 32 from IsWow64Process.
        /// </summary>
        public int GetProcessBits()
        {
            if (!Is64BitOperatingSystem) return 32;
            using (var handle = GetHandle(PROCESS_QUERY_LIMITED_INFORMATION))
            {
                if (handle.IsInvalid)
                {
                    int error = Marshal.GetLastWin32Error();
                    if (error != ERROR_ACCESS_DENIED) throw new Win32Exception(error);
                    return 0;
                }

                return IsProcess64(handle) ? 64 : 32;
            }
        }

        public string GetCommandLine()
        {
            // Returns null on access denied; other open failures and failed or short memory reads
            // throw.
            using (var handle = GetHandle(PROCESS_QUERY_LIMITED_INFORMATION | PROCESS_VM_READ))
            {
                if (handle.IsInvalid)
                {
                    int error = Marshal.GetLastWin32Error();
                    if (error != ERROR_ACCESS_DENIED) throw new Win32Exception(error);
                    return null;
                }

                return GetCommandLine(handle);
            }
        }

        public string[] GetCommandLineArgs()
        {
            return GetCommandLine().Parse();
        }

        static ProcessEx Wrap(Process process)
        {
            return new ProcessEx(process);
        }

        /// <summary>
        /// ToArray wraps every Process now rather than during later enumeration.
        /// </summary>
        static ProcessEx[] Wrap(IEnumerable<Process> processes)
        {
            return processes.Select(Wrap).ToArray();
        }

        /// <summary>
        /// Every handle also carries SYNCHRONIZE so it can be waited on. The caller owns the
        /// returned handle, and failure comes back as an invalid handle with the error left for
        /// Marshal.GetLastWin32Error.
        /// </summary>
        SafeWaitHandle GetHandle(int access = 0)
        {
            if ((access & PROCESS_QUERY_LIMITED_INFORMATION) != 0 && !CanLimitedQuery)
            {
                access &= ~PROCESS_QUERY_LIMITED_INFORMATION;
                access |= PROCESS_QUERY_INFORMATION; //fallback if limited not supported
            }
            access |= SYNCHRONIZE;
            return OpenProcess(access, false, Id);
        }

        /// <summary>
        /// Opens a synchronize-only handle; unlike the query helpers it throws at once when the
        /// handle is invalid, and ownership passes to the returned WaitHandle.
        /// </summary>
        WaitHandle GetWaitHandle()
        {
            var waitHandle = GetHandle();
            if (waitHandle.IsInvalid) throw new Win32Exception(Marshal.GetLastWin32Error());
            return new ProcessWaitHandle(waitHandle);
        }

        void EnsureHasExited()
        {
            // Goes through HasExited, so it also updates cached exit state and may raise Exited.
            if (!HasExited)
                throw new InvalidOperationException("Process hasn't exited");
        }

        /// <summary>
        /// _watchingForExit is set before registering so a second caller inside the lock sees it,
        /// and it is reset if either step throws. The wait has no timeout and fires once.
        /// </summary>
        void EnsureWatchingForExit()
        {
            if (!_watchingForExit)
            {
                using (_syncRoot.Enter())
                {
                    if (!_watchingForExit)
                    {
                        _watchingForExit = true;
                        try
                        {
                            _waitHandle = GetWaitHandle();
                            _registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(_waitHandle, CompletionCallback, null, -1, true);
                        }
                        catch
                        {
                            _watchingForExit = false;
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// timedOut is never true because the wait was registered with no timeout; unregistering
        /// first closes the wait handle before handlers run.
        /// </summary>
        void CompletionCallback(object state, bool timedOut)
        {
            StopWatchingForExit();
            RaiseOnExited();
        }

        /// <summary>
        /// Unregister(null) does not wait for a callback already running; the wait handle is then
        /// closed, which closes its process handle.
        /// </summary>
        void StopWatchingForExit()
        {
            if (_watchingForExit)
            {
                using (_syncRoot.Enter())
                {
                    if (_watchingForExit)
                    {
                        _watchingForExit = false;
                        _registeredWaitHandle.Unregister(null);
                        _registeredWaitHandle = null;
                        _waitHandle.Close();
                        _waitHandle = null;
                    }
                }
            }
        }

        /// <summary>
        /// Handlers invoked synchronously run while the lock is still held.
        /// </summary>
        void RaiseOnExited()
        {
            if (!_raisedOnExited)
            {
                using (_syncRoot.Enter())
                {
                    if (!_raisedOnExited)
                    {
                        _raisedOnExited = true;
                        OnExited();
                    }
                }
            }
        }

        /// <summary>
        /// The delegate is copied so a handler removed on another thread between the null test and
        /// the call cannot cause a null reference. When SynchronizingObject requires it, the event
        /// is posted with BeginInvoke and this method returns without waiting.
        /// </summary>
        void OnExited()
        {
            var exited = Exited;

            if (exited != null)
            {
                if (SynchronizingObject != null && SynchronizingObject.InvokeRequired)
                    SynchronizingObject.BeginInvoke(exited, new object[] { this, EventArgs.Empty });
                else
                    exited(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Opens a limited-query handle for one snapshot and closes it afterwards; an invalid
        /// handle throws with the last Win32 error.
        /// </summary>
        [DebuggerStepThrough]
        ProcessThreadTimes GetProcessTimes()
        {
            using (var handle = GetHandle(PROCESS_QUERY_LIMITED_INFORMATION))
            {
                if (handle.IsInvalid) throw new Win32Exception(Marshal.GetLastWin32Error());
                return new ProcessThreadTimes(handle);
            }
        }

        /// <summary>
        /// On a 64-bit OS a process not running under WOW64 is 64-bit; a failed call throws.
        /// </summary>
        static bool IsProcess64(SafeWaitHandle handle)
        {
            if (!Is64BitOperatingSystem) return false;

            bool wow64;
            if (!IsWow64Process(handle, out wow64))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            return !wow64;
        }

        /// <summary>
        /// Same memory walk as the last fallback in GetMainModuleFileName, but the UNICODE_STRING
        /// is taken at 0x70 on a 64-bit OS and 0x40 on a 32-bit one, past the pointer read at the
        /// PEB offset.
        /// </summary>
        static string GetCommandLine(SafeWaitHandle handle)
        {
            int PEBAddressOffset = Is64BitOperatingSystem ? 0x20 : 0x10;
            int CommandLineOffset = Is64BitOperatingSystem ? 0x70 : 0x40;

            if (Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                var info = QueryProcess64(handle);
                long PEBAddress = ReadMemory64<Int64>(handle, info.PebBaseAddress + PEBAddressOffset);
                var infoStructure = ReadMemory64<UNICODE_STRING64>(handle, PEBAddress + CommandLineOffset);
                byte[] bytesData = ReadMemory64<byte>(handle, infoStructure.Buffer, (int)infoStructure.Length);
                return Encoding.Unicode.GetString(bytesData);
            }
            else
            {
                var info = QueryProcess(handle);
                IntPtr PEBAddress = ReadMemory<IntPtr>(handle, info.PebBaseAddress + PEBAddressOffset);
                var infoStructure = ReadMemory<UNICODE_STRING>(handle, PEBAddress + CommandLineOffset);
                byte[] bytesData = ReadMemory<byte>(handle, infoStructure.Buffer, (int)infoStructure.Length);
                return Encoding.Unicode.GetString(bytesData);
            }
        }

        /// <summary>
        /// Class 0 fills the basic-information layout; the returned length must equal the 48-byte
        /// struct or CheckEquals throws.
        /// </summary>
        static PROCESS_BASIC_INFORMATION_WOW64 QueryProcess64(SafeWaitHandle handle)
        {
            var info = new PROCESS_BASIC_INFORMATION_WOW64();
            var size = Marshal.SizeOf(info);
            int length;
            CheckNtStatus(NtWow64QueryInformationProcess64(handle, 0, out info, size, out length));
            CheckEquals(size, length);
            return info;
        }

        /// <summary>
        /// The struct is boxed so the AsAny import can write into it, then unboxed; a read shorter
        /// than the struct size throws.
        /// </summary>
        static T ReadMemory64<T>(SafeWaitHandle handle, long address) where T : struct
        {
            object value = new T();
            int size = Marshal.SizeOf(typeof(T));
            long read;
            CheckNtStatus(NtWow64ReadVirtualMemory64(handle, address, value, size, out read));
            CheckEquals(size, read);
            return (T)value;
        }

        /// <summary>
        /// Reads count contiguous elements in one call; the expected byte count is the element size
        /// times count.
        /// </summary>
        static T[] ReadMemory64<T>(SafeWaitHandle handle, long address, int count) where T : struct
        {
            var values = new T[count];
            int size = Marshal.SizeOf(typeof(T)) * count;
            long read;
            CheckNtStatus(NtWow64ReadVirtualMemory64(handle, address, values, size, out read));
            CheckEquals(size, read);
            return values;
        }

        static PROCESS_BASIC_INFORMATION QueryProcess(SafeWaitHandle handle)
        {
            var info = new PROCESS_BASIC_INFORMATION();
            var size = Marshal.SizeOf(info);
            int length;
            CheckNtStatus(NtQueryInformationProcess(handle, 0, out info, size, out length));
            CheckEquals(size, length);
            return info;
        }

        static T ReadMemory<T>(SafeWaitHandle handle, IntPtr address) where T : struct
        {
            object value = new T();
            IntPtr size = (IntPtr)Marshal.SizeOf(typeof(T));
            IntPtr read;
            CheckNtStatus(NtReadVirtualMemory(handle, address, value, size, out read));
            CheckEquals(size, read);
            return (T)value;
        }

        static T[] ReadMemory<T>(SafeWaitHandle handle, IntPtr address, int count) where T : struct
        {
            var values = new T[count];
            IntPtr size = (IntPtr)(Marshal.SizeOf(typeof(T)) * count);
            IntPtr read;
            CheckNtStatus(NtReadVirtualMemory(handle, address, values, size, out read));
            CheckEquals(size, read);
            return values;
        }

        /// <summary>
        /// Any non-zero NTSTATUS throws, including informational and warning codes. The status
        /// becomes a Win32 error when a mapping exists, and otherwise the raw status is the
        /// exception's code.
        /// </summary>
        static void CheckNtStatus(int status)
        {
            if (status != 0)
            {
                int error = RtlNtStatusToDosError(status);
                throw new Win32Exception(error == ERROR_MR_MID_NOT_FOUND ? status : error);
            }
        }

        /// <summary>
        /// Rejects partial reads and short query results with a plain Exception naming both values.
        /// </summary>
        static void CheckEquals<T>(T expected, T actual) where T : IEquatable<T>
        {
            if (!expected.Equals(actual))
                throw new Exception("Not equal: " + expected  + " " + actual);
        }

        /// <summary>
        /// Overload for the native-width readers, whose expected and actual sizes are IntPtr
        /// values.
        /// </summary>
        static void CheckEquals(IntPtr expected, IntPtr actual)
        {
            if (expected != actual)
                throw new Exception("Not equal: " + expected + " " + actual);
        }
    }
}
