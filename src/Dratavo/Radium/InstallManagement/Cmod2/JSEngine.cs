/*
 * Runs a package's install script in a Jint engine and exposes host functions the script uses to
 * check, delete and copy files, edit XML files in the game folder and ask the user to choose. Most
 * copies are only collected in InstallFileQueue as source and target pairs, which ScriptComplete
 * reports with a final state. Every target path goes through GetTargetFilePath, which rejects
 * paths resolving outside the game folder. Prompts block the script thread on a ManualResetEvent
 * until another thread calls PromptChoiceReturn, UserMessageReturn or CancelUserInput, or the
 * timeout passes. A failing host function reports failure at once but lets the script keep
 * running, and Start then skips its success report because IsRunning is false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

using Jint;
using Jint.Native;
using Dratavo.Radium.InstallManagement.Cmod2.Models;
using Dratavo.Logging;
using Dratavo.Common.Extensions;
using Dratavo.Radium.InstallManagement.Cmod2.Scripting;

namespace Dratavo.Radium.InstallManagement.Cmod2
{
    public class JSEngine
    {
        #region Variables

        /// <summary>
        /// Longest wait for a user answer, 1200 s or 20 minutes, before the install fails.
        /// </summary>
        private const int UserWaitTimeoutInSeconds = 1200;
        private PackageInstance _package;
        private int _addonID;
        private IGameInstance _gameInstance;
        /// <summary>
        /// Replaced by a fresh unset event at the start of each wait, so the return methods release
        /// only the current prompt.
        /// </summary>
        private ManualResetEvent _sync = new ManualResetEvent(false);

        private JintEngine _engine;
        private ObservableCollection<PackageFile> _files;
        private bool _isDebug;
        /// <summary>
        /// Files the script asked to install but that are not yet copied; passed to ScriptComplete
        /// with the final state.
        /// </summary>
        public List<FileData> InstallFileQueue = new List<FileData>();
        #endregion

        #region Events

        /// <summary>
        /// Called with the queue and the final state; a failing host function can call it while the
        /// script is still running.
        /// </summary>
        public Action<List<FileData>, EPackageInstallState> ScriptComplete;
        #endregion

        #region Properties

        public string TargetPath { get; set; }
        public string ScriptInstall { get; set; }
        public bool IsRunning { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Copies what it needs from the package and registers the host functions; if anything
        /// throws, failure is reported at once, and if the engine was never created Start only
        /// logs.
        /// </summary>
        public JSEngine(PackageInstance package, IGameInstance gameInstance, int addonID)
        {
            try
            {
                this.TargetPath = package.GamePath;

                this._package = package;
                this._gameInstance = gameInstance;
                this._addonID = addonID;
                this._isDebug = package.IsDebug;

                this._files = package.Files;

                this.ScriptInstall = package.ScriptInstall;
                this._engine = new JintEngine();

                //Set script functions to be available to JS Engine
                this._engine.SetFunction("print", new Action<string>(this.Print));
                this._engine.SetFunction("fileExists", new Func<string,bool>(this.FileExists));
                this._engine.SetFunction("fileDelete", new Action<string>(this.FileDelete));
                this._engine.SetFunction("fileCopy", new Action<string, string>(this.FileCopy));
                this._engine.SetFunction("xmlUpdate", new Action<string, string, string>(this.XmlUpdate));
                // xmlInsert and xmlCreateOrUpdate are bound to the same XmlUpdate method as
                // xmlUpdate.
                this._engine.SetFunction("xmlInsert", new Action<string, string, string>(this.XmlUpdate));
                this._engine.SetFunction("xmlRemove", new Action<string, string, string>(this.XmlRemove));
                this._engine.SetFunction("xmlMerge", new Action<string>(this.XmlMerge));
                this._engine.SetFunction("xmlCreateOrUpdate", new Action<string, string, string>(this.XmlUpdate));
                // The second argument arrives from the script as an object and is cast to bool
                // inside InstallOption.
                this._engine.SetFunction("installOption", new Action<string, object>(this.InstallOption));
                this._engine.SetFunction("choice", new Func<string, JsArray, object>(this.PromptChoice));
            }
            catch (Exception ex)
            {
                Logger.Error("CMOD2 Package - Scripting error. Details: {0}", ex.CompleteDetails());
                this.ScriptEnded(EPackageInstallState.Failed);
            }
        }
        #endregion

        #region Script Interactions

        /// <summary>
        /// Runs the whole script synchronously on the calling thread, which is the thread prompts
        /// block. Success is reported only if no host function has already ended the install.
        /// </summary>
        public void Start()
        {
            if (this._engine == null)
            {
                Logger.Error("Attempted start before JIntEngine initialization");
                return;
            }

            try
            {
                IsRunning = true;
                this._engine.Run(this.ScriptInstall);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // A host function may already have reported failure, which cleared IsRunning.
                if (IsRunning)
                {
                    this.ScriptEnded(EPackageInstallState.Failed);
                }
                return;
            }

            if (IsRunning)
            {
                this.ScriptEnded(EPackageInstallState.Successful);
            }
        }

        /// <summary>
        /// Blocks the script until UserMessageReturn or CancelUserInput sets the event; a timeout
        /// throws, is caught below and marks the install failed.
        /// </summary>
        private void Print(string msg)
        {
            try
            {
                this._sync = new ManualResetEvent(false);
                if (!this._sync.WaitOne(TimeSpan.FromSeconds(UserWaitTimeoutInSeconds)))
                {
                    throw new Exception("Installation timed out waiting for user input", new TimeoutException());
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CMOD2 Package - Scripting error. Details: {0}", ex.CompleteDetails());
                this.ScriptEnded(EPackageInstallState.Failed);
            }
        }

        /// <summary>
        /// Clearing IsRunning first lets Start tell that an end has already been reported.
        /// </summary>
        private void ScriptEnded(EPackageInstallState state)
        {
            IsRunning = false;
            if (ScriptComplete != null)
            {
                ScriptComplete(InstallFileQueue, state);
            }
        }

        /// <summary>
        /// Finds the package file whose relative path matches case-insensitively and whose group
        /// equals groupName exactly, so null finds only ungrouped files; returns its full path, or
        /// null on no match or on any exception such as a file with a null relative path.
        /// </summary>
        private string GetSourcePath(string relativePath, string groupName)
        {
            try
            {
                var file = (from p in this._files
                            where p.RelativePath.ToLowerInvariant() == relativePath.ToLowerInvariant() &&
                                  p.Group == groupName                            
                            select p).FirstOrDefault();
                if (file == null)
                {
                    return null;
                }

                return file.FullPath;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the target path and throws unless its full form lies inside the base folder:
        /// GameRootPath when set, else TargetPath, else the current directory. The base gets one
        /// trailing separator before the prefix test, so base C:\Game accepts C:\Game\a.xml but
        /// rejects C:\Game2\a.xml and C:\a.xml. The combined path, not its full form, is returned.
        /// </summary>
        private string GetTargetFilePath(string relativePath)
        {
            string combined = CmodUtils.GetCombinedPath(this._package.GameRootPath, this.TargetPath, relativePath);
            string basePath = string.IsNullOrEmpty(this._package.GameRootPath) ? this.TargetPath : this._package.GameRootPath;
            string fullBase = string.IsNullOrEmpty(basePath) ? Directory.GetCurrentDirectory() : Path.GetFullPath(basePath);
            fullBase = fullBase.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullTarget = Path.GetFullPath(combined);

            if (!fullTarget.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Could not use '" + relativePath + "'. The path is outside the game folder.");
            }

            return combined;
        }

        //allows check if file exists relative to this.TargetPath
        public bool FileExists(string source)
        {
            // Any failure, including a rejected path, marks the install failed and then returns
            // false to the script.
            try
            {
                return File.Exists(this.GetTargetFilePath(source));
            }
            catch
            {
                    this.ScriptEnded(EPackageInstallState.Failed);
            }

            return false;
        }

        //allows deletion of an existing file relative to this.TargetPath
        public void FileDelete(string source)
        {
            try
            {
                string fileToDelete = this.GetTargetFilePath(source);

                if (!File.Exists(fileToDelete))
                {
                    // A missing file is ignored unless the package is in debug mode, where it
                    // fails the install.
                    if (this._isDebug)
                    {
                        throw new Exception("Could not delete '" + source + "'. The file does not exist.");
                    }

                    return;
                }

                File.Delete(fileToDelete);
            }
            catch
            {
                    this.ScriptEnded(EPackageInstallState.Failed);
            }
        }

        //allows copy file from source to target any overwrites accepted (will overwrite without warning)
        public void FileCopy(string source, string target)
        {
            // Queues rather than copies. The source must be an ungrouped package file that exists
            // on disk; a null target installs it at the same relative path as the source.
            try
            {
                string targetPath = target;

                //combine source path with source filepath
                string sourcePath = this.GetSourcePath(source, null);
                if (sourcePath == null)
                {
                    throw new Exception("Could not install '" + source + "'. File does not exist.");
                }

                //this is if the user tries to get target path of a file that doesnt exist in the package
                if (!File.Exists(sourcePath))
                {
                    throw new Exception("Could not install '" + source + "'. File does not exist.");
                }

                if (target == null)
                {
                    targetPath = this.GetTargetFilePath(source);
                }
                else
                {
                    targetPath = this.GetTargetFilePath(target);
                }

                this.InstallFileQueue.Add(new FileData(sourcePath, targetPath));
            }
            catch
            {
                    this.ScriptEnded(EPackageInstallState.Failed);
            }
        }

        /// <summary>
        /// Collects every file in groupName, then either copies them all now, overwriting existing
        /// files, or appends them to the queue. A null groupName matches nothing. All paths are
        /// resolved first, so one rejected path fails the install before any file of the group is
        /// copied or queued; a non-bool immediateCopy also fails it.
        /// </summary>
        public void InstallOption(string groupName, object immediateCopy)
        {
            try
            {
                List<FileData> fileDataList = new List<FileData>();

                //combine source path with source filepath
                foreach (var file in this._files)
                {
                    if (file.Group != null && file.Group == groupName)
                    {
                        string sourcePath = this.GetSourcePath(file.RelativePath, groupName);
                        string targetPath = this.GetTargetFilePath(file.RelativePath);
                        fileDataList.Add(new FileData(sourcePath, targetPath));
                    }
                }

                //Check Options
                bool copyNow = false;
                if (immediateCopy != null)
                {
                    copyNow = (bool)immediateCopy;
                }

                //either add files to queue or move files to existing directory
                //this will overwrite existing directories without warning
                if (copyNow)
                {
                    // A copy failing midway leaves the files copied before it in place.
                    foreach (FileData m in fileDataList)
                    {
                        File.Copy(m.SourceFile, m.TargetFile, true);
                    }
                }
                else
                {
                    foreach (FileData m in fileDataList)
                    {
                        InstallFileQueue.Add(m);
                    }
                }
            }
            catch
            {
                    this.ScriptEnded(EPackageInstallState.Failed);
            }
        }

        /// <summary>
        /// Makes sure every element on a slash-separated path exists, creating missing ones, and
        /// returns the last; for /Root/Mods on an empty document it creates Root, then Mods inside
        /// it, and returns Mods.
        /// </summary>
        private XmlNode makeXPath(XmlDocument doc, string xpath)
        {
            return makeXPath(doc, doc, xpath);
        }

        private XmlNode makeXPath(XmlDocument doc, XmlNode parent, string xpath)
        {
            // this should start with "/Root/"
            string[] parts = xpath.Trim('/').Split('/');
            // An empty path or a lone slash leaves one empty segment, which ends the recursion at
            // the current parent.
            string next = parts.First();
            if (string.IsNullOrEmpty(next))
            {
                return parent;
            }

            // Each segment is looked up as an XPath relative to the parent and, if absent, created
            // as an element with that name.
            XmlNode child = parent.SelectSingleNode(next) ?? parent.AppendChild(doc.CreateElement(next));
            string rest = String.Join("/", parts.Skip(1).ToArray());
            return makeXPath(doc, child, rest);
        }

        /// <summary>
        /// Parses one XML fragment and returns its root element; with no resolver, external
        /// references are not fetched.
        /// </summary>
        private static XmlElement GetElement(string xml)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.XmlResolver = null;
            xdoc.LoadXml(xml);

            return xdoc.DocumentElement;
        }

        /// <summary>
        /// Compares the exact OuterXml text of direct children only, so the same element with
        /// attributes in another order counts as different.
        /// </summary>
        private static bool ElementExists (XmlElement element, string outerXml)
        {
            foreach (var e in element.ChildNodes)
            {
                if (((XmlNode)e).OuterXml == outerXml)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the element given as XML text under the node at xpath, or under the document root
        /// when xpath is null. A missing file is created with a declaration and the path, or a Root
        /// element when xpath is null. The file is written only when no identical child was already
        /// there; an xpath selecting nothing or a non-element fails the install.
        /// </summary>
        public void XmlUpdate(string source, string xpath, string value)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                string targetFile = this.GetTargetFilePath(source);
                XmlElement root;

                if (!File.Exists(targetFile))
                {
                    // make new root and full xpath
                    XmlDeclaration dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
                    doc.AppendChild(dec);
                    this.makeXPath(doc, xpath ?? "/Root");
                }
                else
                {
                    doc.Load(targetFile);
                }

                // find parent element

                if (xpath == null)
                {
                    root = doc.DocumentElement;
                }
                else
                {
                    root = (XmlElement)doc.SelectSingleNode(xpath);
                }

                // Importing is needed because the parsed element belongs to another document.
                XmlNode selected = doc.ImportNode(GetElement(value), true);

                // don't duplicate
                if (!ElementExists(root, selected.OuterXml))
                {
                    // add to parent element not root node ( not always target )
                    root.AppendChild(selected);

                    // save
                    doc.Save(targetFile);
                }
            }
            catch
            {
                    this.ScriptEnded(EPackageInstallState.Failed);
            }

        }

        /// <summary>
        /// Merges the same-named ungrouped package XML file into the target: a missing target is
        /// copied as is; otherwise each top-level child of the source root is appended to the
        /// target root unless an identical child exists, and the target is saved.
        /// </summary>
        public void XmlMerge(string source)
        {
            try
            {
                // combine source file (absolute path)
                string targetFile = this.GetTargetFilePath(source);

                // combine target path with source filepath
                string sourcePath = this.GetSourcePath(source, null);

                //this is if the user tries to get target path of a file that doesnt exist in the package
                if (sourcePath == null)
                {
                    throw new Exception("Could not install '" + source + "'. File does not exist.");
                }

                XmlDocument xdSource = new XmlDocument();
                XmlDocument xdTarget = new XmlDocument();

                xdSource.XmlResolver = null;
                xdTarget.XmlResolver = null;

                //file copy if it doesn't exist
                if (!File.Exists(targetFile))
                {
                    File.Copy(sourcePath, targetFile);
                    return;
                }
                else
                {
                    // read the files
                    xdSource.Load(sourcePath);                          // absolute path
                    xdTarget.Load(targetFile);                          // absolute path
                }

                XmlElement source2 = xdSource.DocumentElement;
                XmlElement target = xdTarget.DocumentElement;

                //foreach append element to end
                foreach (XmlNode currentNode1 in source2.ChildNodes)
                {
                    // don't duplicate
                    if (!ElementExists(target, currentNode1.OuterXml))
                    {
                        XmlNode appendChild = xdTarget.ImportNode(currentNode1, true);
                        if (target != null)
                        {
                            target.AppendChild(appendChild);
                        }
                    }
                }

                xdTarget.Save(targetFile);
            }
            catch
            {
                    this.ScriptEnded(EPackageInstallState.Failed);
            }

        }

        /// <summary>
        /// Returns the first direct child whose OuterXml matches exactly, or null.
        /// </summary>
        private static XmlNode GetElementFromString(XmlElement element, string outerXml)
        {
            foreach (XmlNode e in element.ChildNodes)
            {
                if (e.OuterXml == outerXml)
                {
                    return e;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes the first direct child of the selected node matching the given XML text exactly;
        /// a missing file or no match leaves the file unwritten.
        /// </summary>
        public void XmlRemove(string source, string xpath, string value)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                string targetFile = this.GetTargetFilePath(source);
                XmlElement root;

                if (!File.Exists(targetFile))
                {
                    return;
                }
                else
                {
                    doc.Load(targetFile);
                }

                // find parent element

                if (xpath == null)
                {
                    root = doc.DocumentElement;
                }
                else
                {
                    root = (XmlElement)doc.SelectSingleNode(xpath);
                }

                XmlNode selected = doc.ImportNode(GetElement(value), true);
                XmlNode node = GetElementFromString(root, selected.OuterXml);

                if (node != null)
                {
                    root.RemoveChild(node);

                    // save
                    doc.Save(targetFile);
                }
            }
            catch
            {
                    this.ScriptEnded(EPackageInstallState.Failed);
            }

        }

        /// <summary>
        /// Builds items from the script array, blocks for an answer and returns the chosen item's
        /// own script object. The answer is matched against titles exactly; no match falls back to
        /// the first default item, else the first item. For titled items A (default) and B, an
        /// answer of B returns B and a cancel returns A. An empty array returns null without
        /// waiting; a timeout or a bad item fails the install and returns null.
        /// </summary>
        public object PromptChoice(string title, JsArray data)
        {
            try
            {
                ObservableCollection<PromptChoiceItem> items;

                items = new ObservableCollection<PromptChoiceItem>();

                // Each array value is cast to JsObject, the default value is cast to bool and the
                // order value converted to int; values that cannot be converted throw and fail the
                // install.
                foreach (var jsi in data.m_data.Values)
                {
                    PromptChoiceItem item = new PromptChoiceItem();
                    item.SourceObject = jsi;

                    var obj = (JsObject)jsi;
                    if (obj["title"] != null)
                    {
                        item.Text = obj["title"].Value.ToString();                        
                    }
                    if (obj["description"] != null)
                    {
                        item.Description = obj["description"].Value.ToString();
                    }
                    if (obj["default"] != null && obj["default"].Value != null)
                    {
                        item.IsDefault = (bool)obj["default"].Value;
                    }
                    if (obj["order"] != null && obj["order"].Value != null)
                    {
                        item.Order = Convert.ToInt32(obj["order"].Value);
                    }

                    items.Add(item);
                }

                if (items.Count == 0)
                {
                    return null;
                }

                // Cleared so an answer left from an earlier prompt is not taken for this one.
                this.ReturnedChoice = null;

                this._sync = new ManualResetEvent(false);
                if (!this._sync.WaitOne(TimeSpan.FromSeconds(UserWaitTimeoutInSeconds)))
                {
                    throw new Exception("Installation timed out waiting for user input", new TimeoutException());
                }

                // get default, but pass back whatever they clicked.

                PromptChoiceItem target = items.FirstOrDefault(i => i.IsDefault) ?? items[0];

                return (items.FirstOrDefault(i => i.Text == ReturnedChoice) ?? target).SourceObject;
            }
            catch (Exception ex)
            {
                Dratavo.Logging.Logger.Error("Script Failure", ex.Message);


                this.ScriptEnded(EPackageInstallState.Failed);
                return null;
            }
        }

        private string ReturnedChoice { get; set; }

        /// <summary>
        /// Stores the answer before releasing the wait, so the script thread sees it when it wakes.
        /// </summary>
        public void PromptChoiceReturn(string title)
        {
            this.ReturnedChoice = title;
            this._sync.Set();
        }

        public void UserMessageReturn()
        {
            this._sync.Set();
        }

        /// <summary>
        /// Releases the wait without an answer, so a pending choice falls back to its default.
        /// </summary>
        public void CancelUserInput()
        {
            this._sync.Set();
        }      
        #endregion   
    }
}
