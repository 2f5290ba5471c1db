// IDE stand-in: the code publisher's notice that a resource's code file was saved (resource, file path).
using System;
using SolbeTec.Events;
using SolbeTec.Resources;

namespace DalroMex.CodeCompose
{
    public static class CodePublisher
    {
        public static readonly EventHook<Action<ResourceBase, string>> OnParseFile = new EventHook<Action<ResourceBase, string>>();
    }
}
