/*
 * Game specifications for this game: content folder "wow", delta diffs supported, arbitrary
 * dependency files disallowed, and a missing dependency not treated as a failure.
 */
using Dratavo.Games.Core.Specifications;

namespace Dratavo.Games.Wow.Specifications
{
	internal class GameSpecifications : DefaultGameSpecifications
	{
		public override string DefaultContentFolderName => "wow";

		public override bool ShouldAllowAnyDependencyFile => false;

		public override bool ShouldFailOnMissingDependency => false;

		public override bool SupportsDeltaDiffs => true;
	}
}
