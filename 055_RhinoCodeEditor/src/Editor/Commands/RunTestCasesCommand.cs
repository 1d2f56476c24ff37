/*
 * Runs test cases after waiting for each of their languages to become ready. The cases are either
 * passed as arguments or are those the Tests panel returns. Success triggers a TestResultsChanged
 * state update, and a failure is logged and shown as an error notification. The command is enabled
 * only when the base rules allow it and a tests directory is set.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
 

using Rhino;
using Rhino.UI;

using RhinoCodeEditor.Attributes;
using RhinoCodeEditor.Commands;
using RhinoCodeEditor.Editor.Panels.Browsers;


namespace RhinoCodeEditor.Editor.Commands {
    [CommandId("editor.runTestCases")]
    sealed class RunTestCasesCommand : WithEditorReadyNotEmbeddedCommand, ICommandWithArgs<TestCasesCommandArgs> {
        TestCasesCommandArgs? ICommandWithArgs<TestCasesCommandArgs>.Arguments { get; set; }


        public void Execute(TestCasesCommandArgs args) {
            using(new ArgsProvider<TestCasesCommandArgs>(this, args)) {
                base.Execute();    
            }
        }


        public override StateScope StateScope { get; protected set; } = StateScope.CurrentStateChange | StateScope.TestsDirectoryChanged;


        public RunTestCasesCommand() {
            Title = LOC.STR("Run Test Cases");
            Description = LOC.STR("Run test cases in Tests panel");
        }


        public override async Task ExecuteWith(RCE rce) {
            StoredTestCase[] test_cases;

            // Arguments passed through Execute take priority over the Tests panel's test cases.
            if(!TryGetTestCasesFromArgs(out test_cases)) {
                test_cases = await rce.Browser.Tests.GetTestCasesAsync();
            }

            // The set makes each language get waited on once. For example, five cases in one
            // language and two in another lead to two waits, run one after the other.
            var languages = test_cases.Select(tc => tc.LanguageSpec).ToHashSet();
            
            foreach(var language in languages) { 
                await rce.WaitLanguageReadyAsync(language);
            }

            try {
                await rce.Browser.Tests.RunTestCases(test_cases);
                // A results change is signalled only when the run completes without throwing.
                rce.ActiveState.Trigger(StateScope.TestResultsChanged);
            } catch(Exception x) {
                RhinoCode.Logger.Error($"Unknown error running test cases | {x}");
                rce.NotifyError(LOC.STR("Error Running Test Cases"));
            }
        }

        public override void UpdateState(RCE rce) {
            base.UpdateState(rce);

            Enabled = Enabled && rce.ActiveState.HasTestsDirectory;
        }


        bool TryGetTestCasesFromArgs(out StoredTestCase[]? testCases) {
            testCases = null;
            if(((ICommandWithArgs<TestCasesCommandArgs>)this).Arguments is TestCasesCommandArgs args) {
                testCases = args.TestCases;
                return true;
            }

            return false;
        }
    }
}
