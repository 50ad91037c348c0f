// Stand-in for ProtoAPI, a third-party plug-in: the scripts only import its namespace (`using ProtoAPI;`),
// so only the namespace exists here.
namespace ProtoAPI {
	internal class ProtoAPINamespace {
	}
}
