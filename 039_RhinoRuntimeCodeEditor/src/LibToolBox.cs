/*
 * Runs tools taken from a library by first adding the tool's code to the codes aspect, then
 * finding the resulting code item, then restoring and running that item. Persistence is a no-op,
 * since Write and Read do nothing.
 */
using System;
using System.Threading.Tasks;
using Rhino.Runtime.Code.Editor.Aspects;
using Rhino.Runtime.Code.Serialization;
using Rhino.Runtime.Code.Storage;

namespace Rhino.Runtime.Code.Editor
{
    public class LibToolBox<T> : GarageToolBox where T : ILibrary
    {
        protected readonly T m_lib;
        public LibToolBox(ICodesAspect codes, T library, string title, string description) : base(GarageToolBoxKind.Library, library.Base, codes, title, description)
        {
            m_lib = library;
        }

        public override async Task<bool> Operate(IGarageTool tool)
        {
            // The && chain short-circuits: if adding fails, the lookup and run are skipped and
            // false is returned, and the out variable is only used after TryFind succeeds.
            return await m_codes.TryAdd(tool.Code) &&
                m_codes.TryFind(tool.Code, out ICodeItem code) &&
                   await m_codes.RestoreAndRun(code);
        }

        public override async Task<bool> Operate(IGarageTool tool, IProgress<ProgressReport> reporter)
        {
            // Same add, find and run sequence as above, with the reporter passed to RestoreAndRun
            // for progress updates.
            return await m_codes.TryAdd(tool.Code) &&
                m_codes.TryFind(tool.Code, out ICodeItem code) &&
                   await m_codes.RestoreAndRun(code, reporter);
        }

        public override void Write(IWriter writer) { }
        public override void Read(IReader reader) { }
    }
}
