/*
 * Shows the extra-use animation only on non-player turns, flagging whether the player number is 2.
 */
using FIR;
using UnityEngine;

public class CGameView : MonoBehaviour, FIR.IGameView
{
    public CGUIExtraUseAnimation extraTriggerAnimation = null;

    public void TriggerExtraUse(ExtraType.Type _type, int _player)
	{
        if( CGame.Instance.SessionControl.IsNonPlayerTurn )
        {
            extraTriggerAnimation.StartAnimation( _type, _player == 2 );
        }
    }
}
