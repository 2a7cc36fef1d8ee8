// Stand-in for UnityEngine.KeyCode (Unity engine): keyboard keys, with the engine's numbering.
namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        A = 97, B = 98, D = 100, E = 101, F = 102, L = 108, P = 112, Q = 113, S = 115, T = 116, V = 118, W = 119, Y = 121,
        F6 = 287,
        LeftShift = 304
    }
}
