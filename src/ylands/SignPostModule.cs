/*
 * Holds a sign's text, saves it as a single string and pushes every change to the entity's
 * GameObject as a SignPostModule_TextChanged message. The text can be set or loaded before the
 * GameObject exists, so OnGoAttached sends the current text again once it does.
 */
using UnityEngine;
using ylands.persistence;

namespace ylands
{
    [Script(
        Name = "Sign",
        Description = "")]
    public sealed class SignPostModule : EntityModule
    {
        private string _text = string.Empty;
        private const int BinaryFormatVersion = 0;
        
        public SignPostModule() {}

        [Script(
            Name = "Text",
            Description = "")]
        public string Text
        {
            get { return this._text; }
            set { this._text = value; SynchronizeLabelText(); }
        }

        

        private void SynchronizeLabelText()
        {
            // With DontRequireReceiver, a GameObject that has no handler for the message raises no
            // error.
            if (this.Owner.GO != null)
                this.Owner.GO.SendMessage("SignPostModule_TextChanged", this.Text, SendMessageOptions.DontRequireReceiver);
        }

        public override void OnGoAttached()
        {
            SynchronizeLabelText();
        }


        public Entity Owner { get; private set; }
        
        public override void OnAttach(Entity parent, ref int propertyBufferOffset)
        {
            // Only the owner is recorded. The offset is left unchanged, so this module takes no
            // property slots.
            this.Owner = parent;
        }

        public override void DeserializeFromBinary(BinaryDeserializer s, ObjectReadContext context, int selfFormatVersion)
        {
            // Sets the field without messaging. OnGoAttached delivers the loaded text later.
            this._text = s.ReadString();
        }

        public override void SerializeToBinary(BinarySerializer s, ObjectWriteContext context)
        {
            s.Write(this.Text);
        }
    }
}
