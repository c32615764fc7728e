// Stand-in for the attributes of the dump (Il2CppDummyDll): they only carry the dump's notes and do nothing.
using System;

namespace Il2CppDummyDll
{
    public class TokenAttribute : Attribute { public string Token; }

    public class AddressAttribute : Attribute { public string RVA; public string Offset; public string VA; }

    public class FieldOffsetAttribute : Attribute { public string Offset; }
}
