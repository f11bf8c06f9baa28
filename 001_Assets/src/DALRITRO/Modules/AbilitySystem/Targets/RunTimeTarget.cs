/*
 * Describes what an ability aims at, either a unit or a map location, as chosen by Type, which
 * defaults to Unit.
 */
using selritor.sync.controllers.game.actors.role;
using DALRITRO.Basic.FixNum;

namespace DALRITRO.AbilitySystem.Targets {
    public class RuntimeTarget {
        public RuntimeTargetType Type { get; set; } = RuntimeTargetType.Unit;
        public LogicRole Unit { get; set; }
        public FixVec2? Location { get; set; }

        public bool HasUnitTarget
        {
            get
            {
                // Each check needs both the type and the matching value, so a location set while
                // Type is Unit does not count.
                return Type == RuntimeTargetType.Unit && Unit != null;
            }
        }
        public bool HasLocationTarget
        {
            get
            {
                return Type == RuntimeTargetType.Location && Location.HasValue;
            }
        }
        public bool IsValid
        {
            get
            {
                switch(Type)
                {
                    case RuntimeTargetType.Unit:
                        if(Unit == null)
                        {
                            return false;
                        }
                        break;
                    case RuntimeTargetType.Location:
                        if(!Location.HasValue)
                        {
                            return false;
                        }
                        break;
                }
                // Types other than Unit and Location need no payload and are always valid.
                return true;
            }
        }
    }
}
