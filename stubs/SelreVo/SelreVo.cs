// Stand-in for SelreVo.dll, the assembly of the host program that compiled scripts run in.
// That program is not part of this project; CompiledScript always references this assembly, so
// an empty one of that name is built beside the library for scripts to compile against.
namespace SelreVo
{
}
