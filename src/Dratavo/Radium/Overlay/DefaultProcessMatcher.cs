/*
 * Scores a running process by which game files sit in its executable's directory. The constructor
 * splits the files into required and optional names. Match returns 0 unless the directory and
 * every required file exist; otherwise it returns a fraction in (0, 1] that rises with each
 * optional file found.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.AddonService.DataModels.Client;
using Dratavo.Common;
using Dratavo.Common.Extensions;

namespace Dratavo.Radium.Overlay
{
    public class DefaultProcessMatcher
    {
        private readonly string[] _required, _optional;

        public DefaultProcessMatcher(IEnumerable<GameFile> files)
        {
            var required = new List<string>();
            var optional = new List<string>();

            foreach (var f in files)
            {
                (f.IsRequired ? required : optional).Add(f.FileName);
            }
            _required = required.ToArray();
            _optional = optional.ToArray();
        }

        public float Match(ProcessEx p)
        {
            float score = 0f;

            var dirName = p.DirectoryName();
            if (!Directory.Exists(dirName) || !_required.All(f => File.Exists(Path.Combine(dirName, f))))
            {
                return 0;
            }

            score = _optional.Count(f => File.Exists(Path.Combine(dirName, f)));
            // With 3 optional files of which 2 exist, the result is (2+1)/(3+1) = 0.75; with no
            // optional files it is always 1.
            return (score + 1f) / (_optional.Length + 1f);
        }
    }
}
