// Stand-in for Rewired, the third-party input plug-in: the scripts only import its namespace (`using Rewired;`),
// so only the namespace exists here.
namespace Rewired {
	internal class RewiredNamespace {
	}
}
