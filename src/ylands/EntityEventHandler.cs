/*
 * Pairs an event handler delegate with caller-supplied user data as one value, so the two can be
 * stored and compared together.
 */
namespace ylands
{
    public struct EntityEventHandler
    {
        public EntityEventHandler(EntityEventHandlerDelegate handler, object userdata)
        {
            this.UserData = userdata;
            this.Handler = handler;
        }

        /// <summary>
        /// Two entries match only when both the delegate and the user data are equal under
        /// object.Equals, which also treats two nulls as equal.
        /// </summary>
        public bool Equals(EntityEventHandler other)
        {
            return object.Equals(this.Handler, other.Handler) && object.Equals(this.UserData, other.UserData);
        }

        public object UserData;

        public EntityEventHandlerDelegate Handler;
    }
}
