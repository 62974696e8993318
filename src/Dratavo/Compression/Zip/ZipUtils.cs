/*
 * Static facade over two lazily built IZipUtils implementations: a default one, and one used by
 * the WithExecutables methods. The default one is built with the stored Sentry service and the
 * SharpZipLib and native extractors. Constructing a ZipUtils sets the shared static fields, so
 * that must happen before any static member is used. Until then, Instance and
 * InstanceWithExecutables dereference a null Lazy and throw NullReferenceException. Every static
 * method only forwards its arguments to one of the two instances, and each later construction
 * replaces both instances.
 */
using Dratavo.Common.Sentry;
using Dratavo.Compression.Zip.Extract;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dratavo.Compression.Zip
{
    public class ZipUtils
    {
        public const string LogCategory = "Zip Utils";

        public delegate void UnzipProgressHandler(int numExtracted, int total, bool isDirectory);
        public delegate void ZipErrorHandler(ZipErrorEventArgs eventArgs);
        public delegate void ZipFileCompletedHandler(ZipFileCompletedEventArgs eventArgs);
        public delegate void ZipFileProcessHandler(ZipFileProcessStartedEventArgs eventArgs);
        public delegate void ZipSaveProgressHandler(ZipProgressEventArgs eventArgs);

        /// <summary>
        /// This is static so that the lambda in CreateDefaultZipUtils reads it when the instance is
        /// first built, not when the Lazy is created.
        /// </summary>
        private static ISentryService _sentryService;

        private static Lazy<IZipUtils> _instance;

        private static Lazy<IZipUtils> _instanceWithExecutables;

        public ZipUtils(ISentryService sentryService)
        {
            _sentryService = sentryService;

            _instance = ProvideZipUtils(false, _sentryService);
            _instanceWithExecutables = ProvideZipUtils(true, _sentryService);
        }

        /// <summary>
        /// Chooses the implementation by flag: true gives UnixZipUtils, false gives the default
        /// built by CreateDefaultZipUtils.
        /// </summary>
        private static Lazy<IZipUtils> ProvideZipUtils(bool withExecutables, ISentryService _sentryService)
        {
            if (withExecutables)
            {
                return new Lazy<IZipUtils>(() => new UnixZipUtils());
            }

            return CreateDefaultZipUtils();
        }

        /// <summary>
        /// The first read builds the implementation, and later reads return the same object until
        /// the constructor runs again. Lazy's default mode lets only one thread run the factory.
        /// </summary>
        public static IZipUtils Instance => _instance.Value;
        public static IZipUtils InstanceWithExecutables => _instanceWithExecutables.Value;

        public static void ExtractZip(FileInfo zip, DirectoryInfo destination, UnzipProgressHandler progressHandler = null)
        {
            Instance.ExtractZip(zip, destination, progressHandler);
        }

        /// <summary>
        /// Extracts a 7-zip archive to the destination.
        /// </summary>
        /// <param name="zip">7zip file to extract.</param>
        /// <param name="destination">Directory to extract to.</param>
        /// <param name="progressHandler">Has no effect right now.</param>
        public static void Extract7Zip(FileInfo zip, DirectoryInfo destination, UnzipProgressHandler progressHandler = null)
        {
            Instance.Extract7Zip(zip, destination);
        }

        public static void ExtractTar(FileInfo zip, DirectoryInfo destination)
        {
            Instance.ExtractTar(zip, destination);
        }

        /// <summary>
        /// Same as ExtractZip, but routed to the UnixZipUtils instance.
        /// </summary>
        public static void ExtractZipWithExecutables(FileInfo zip, DirectoryInfo destination, UnzipProgressHandler progressHandler = null)
        {
            InstanceWithExecutables.ExtractZip(zip, destination, progressHandler);
        }

        public static void ExtractTarWithExecutables(FileInfo zip, DirectoryInfo destination)
        {
            InstanceWithExecutables.ExtractTar(zip, destination);
        }

        public static void DeleteEntries(FileInfo zipFile, string prefix)
        {
            Instance.DeleteEntries(zipFile, prefix);
        }

        public static void Zip(DirectoryInfo source, FileInfo destination, ZipFileProcessHandler fileProcessHandler = null, ZipFileCompletedHandler fileCompletedHandler = null, ZipSaveProgressHandler saveProgressHandler = null, ZipErrorHandler errorHandler = null)
        {
            Instance.Zip(source, destination, fileProcessHandler, fileCompletedHandler, saveProgressHandler, errorHandler);
        }

        public static void ZipFiles(string filename, IEnumerable<ZipItem> zipItems)
        {
            Instance.ZipFiles(filename, zipItems);
        }

        public static void AddDirectoryContentsToZip(FileInfo zip, DirectoryInfo dirToInject)
        {
            Instance.AddFolderContentsToZip(zip, dirToInject);
        }

        /// <summary>
        /// The extractor list keeps SharpZipLibExtractor ahead of NativeExtractor, and
        /// DefaultZipUtils receives them in that order along with the Sentry service.
        /// </summary>
        private static Lazy<IZipUtils> CreateDefaultZipUtils()
        {
            return new Lazy<IZipUtils>(() => 
                new DefaultZipUtils(_sentryService, 
                                    new List<IZipExtractor>() {   
                                                                    new SharpZipLibExtractor(),
                                                                    new NativeExtractor()
                                                              })
                                      );
        }
    }
}
