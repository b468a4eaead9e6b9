/*
 * Console command tmss that logs the size of the save data the server would replicate, in
 * megabytes of 1,000,000 bytes; 2,500,000 bytes logs 2.500MB.
 */
using UnityEngine;

using ylands.gui;

namespace ylands.cc {
    class TestMpSaveSize : ConsoleCommand {
        TestMpSaveSize() : base("tmss", "Test initial data transfer size") {
        }

        public override void Process(ConsoleCommand.ExecutionContext context) {
            var data = ylands.mp.Server.Instance.GetSaveBytesToReplicate();
            Debug.LogFormat("{0:0.000}MB",(data.Length/1000000.0));
        }
    
    }
}
