/*
 * On its first Update, hides the gacha background through the static CGachaSequence instance, if
 * one is set; later frames do nothing.
 */
using UnityEngine;

namespace Galvarex.Home
{
    public class CCheckResultActive : MonoBehaviour
    {
        int counter;
        public void SetSequence( CGachaSequence seq )
        {
        }
        void Update()
        {
            if( this.counter == 0 )
            {
                CGachaSequence.mInstance?.HideGachaBackground();
                counter++;
            }
        }
    }
}
