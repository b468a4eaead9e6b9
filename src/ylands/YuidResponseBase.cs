/*
 * Response base classes that attach an entity uid to a command's answer, one with a result code
 * and one without. Each Fire creates the response for the command, fills in the uid (and the
 * result where there is one), and dispatches it as a world update.
 */
namespace ylands {
    public abstract class YuidResponseBase<T, C> : CommandResponseBase<T, C>
        where T : YuidResponseBase<T, C>, new() where C : IControlCommand {
        protected YuidResponseBase() { }
        public Yuid Uid { get; private set; }
        public static void Fire(C command, Yuid guid) {
            var response = Create(command);
            response.Uid = guid;
            WorldUpdate.Dispatch(response);
        }

        /// <summary>
        /// The uid is written after the base fields, and DoDeserialize reads it back from the same
        /// position as a uint.
        /// </summary>
        protected override void DoSerialize(ylands.persistence.BinarySerializer s) {
            base.DoSerialize(s);
            s.Write(Uid);
        }

        protected override void DoDeserialize(ylands.persistence.BinaryDeserializer s) {
            base.DoDeserialize(s);
            Uid = new Yuid(s.ReadUInt());
        }
    }


    public abstract class YuidResponseBase<T, C, R> : CommandResponseBase<T, C, R>
        where T : YuidResponseBase<T, C, R>, new() where C : IControlCommand
        where R: struct {
        protected YuidResponseBase() { }
        public Yuid Uid { get; private set; }
        public static void Fire(C command, R result, Yuid guid) {
            var response = Create(command);
            response.Result = result;
            response.Uid = guid;
            WorldUpdate.Dispatch(response);
        }
    }
}
