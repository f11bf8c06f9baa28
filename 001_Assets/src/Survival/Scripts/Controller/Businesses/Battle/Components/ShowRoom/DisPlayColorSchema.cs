/*
 * Plain holder of five Unity colors: paint, effect, and red, green and blue masks.
 */
using UnityEngine;

namespace selritor.sync.controllers.game.actors
{
    public class DisplayColorSchema
    {
        public Color Paint;
        public Color Effect;

        public Color RedMask;
        public Color GreenMask;
        public Color BlueMask;
    }
}
