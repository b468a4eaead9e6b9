/*
 * Editor-side trigger zone that reports its own firing in chat. On enter or exit it posts a
 * localized enter or exit text, a colon and the zone's name, then one system line per configured
 * action naming that action's script class. Init must run before any trigger fires: it stores the
 * zone definition, creates a fresh set for touched entity ids, and makes sure the object has a
 * rigidbody.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ylands.scripts
{
    public class CEditTriggerZone : CTriggerZone
    {
        public CEditTriggerZone()
        {
        }

        public void Init( EditTriggerZoneBase editTriggerZone )
        {
            _touchEntitiesLastFrame = new HashSet<Yuid>();
            _editTriggerZone = editTriggerZone;

            // A kinematic rigidbody without gravity lets Unity report trigger contacts without
            // physics moving the zone.
            var rigidbody = gameObject.AddMissingComponent<Rigidbody>();
            rigidbody.isKinematic = true;
            rigidbody.useGravity = false;
        }

        protected override void OnTrigger( EditScriptAction[] editScriptActions, Yuid entityID, CTriggerZone.EditorTriggerEvent triggerEvent )
        {
            string message = string.Empty;
            if( triggerEvent == CTriggerZone.EditorTriggerEvent.OnEnter )
                message = g.LangManager.GetTextValue( "general.message.console.triggerZoneOnEnter", false );
            else
                message = g.LangManager.GetTextValue( "general.message.console.triggerZoneOnExit", false );

            message += ": ";
            global::CSingleton<CChat>.Instance.AddChatEntry( CChat.SystemMessage( message + _editTriggerZone.name ) );

            foreach( var action in editScriptActions )
                global::CSingleton<CChat>.Instance.AddChatEntry( CChat.SystemMessage( g.LangManager.GetScriptClassName( action.GetType() ) ) );
        }
    }
}
