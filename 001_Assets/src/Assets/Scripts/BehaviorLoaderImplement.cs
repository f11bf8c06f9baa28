/*
 * Registers behavior-tree metadata with the behaviac runtime so that trees can read and write
 * fields on AIPlayer agents and call their methods through numeric ids. Load builds two AgentMeta
 * tables, each keyed in AgentMeta._AgentMetas_. It then registers the agent and enum types, with a
 * comparer for each enum, and binds the instance name used by trees. UnLoad removes the type and
 * instance-name registrations. The nested CMethod classes wrap the static Agent list helpers so
 * that their arguments are resolved from tree parameter strings when the method runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using behaviac;

namespace behaviac
{
/// <summary>
/// Loader subclass that the behaviac runtime calls to install and remove this program's
/// reflection-free bindings.
/// </summary>
public class BehaviorLoaderImplement : BehaviorLoader
{
    /// <summary>
    /// Fills the global meta tables in a fixed order: first the signature, then the per-class
    /// metas, then the type names and comparers. It returns true once every call has run.
    /// </summary>
    public override bool Load()
    {
        // The runtime keeps this whole-program signature next to the tables; the literal is used
        // as given.
        behaviac.AgentMeta.TotalSignature = 1296992911U;
        {
            // Meta for the base agent. It carries only the LogMessage static and the five list
            // helpers, so trees on a plain agent can still use them.
            AgentMeta meta = new AgentMeta(24743406U);
            AgentMeta._AgentMetas_[2436498804U] = meta;

            meta.RegisterMethod(1045109914U, new CAgentStaticMethodVoid<string>((param0) => Agent.LogMessage(param0)));
            meta.RegisterMethod(2521019022U, new CMethod_behaviac_Agent_VectorAdd());
            meta.RegisterMethod(2306090221U, new CMethod_behaviac_Agent_VectorClear());
            meta.RegisterMethod(3483755530U, new CMethod_behaviac_Agent_VectorContains());
            meta.RegisterMethod(505785840U, new CMethod_behaviac_Agent_VectorLength());
            meta.RegisterMethod(502968959U, new CMethod_behaviac_Agent_VectorRemove());
        }

        {
            // Meta for AIPlayer. It repeats the LogMessage and list-helper ids from the first
            // meta, so trees bound to this class resolve them in its own table.
            AgentMeta meta = new AgentMeta(812918652U);
            AgentMeta._AgentMetas_[1434789923U] = meta;

            // Each property entry pairs a name with a setter and a getter lambda. The lambdas cast
            // with 'as', so an agent that is not an AIPlayer gives a null and a
            // NullReferenceException when the member is accessed.
            meta.RegisterMemberProperty(3495274470U, 
                new CMemberProperty<int>("AILevel", (Agent self, int value) => { (self as global::AIPlayer).AILevel = value; }, 
                    (Agent self) => 
                    {return (self as global::AIPlayer).AILevel; }));
            // This list is reached through the _get_ and _set_ accessor methods and not by a field
            // or property, unlike PaintActionRollPoint below.
            meta.RegisterMemberProperty(1998521519U, 
                new CMemberProperty<System.Collections.Generic.List<int>>("AttackActionRollPoint", (Agent self, System.Collections.Generic.List<int> value) => { (self as global::AIPlayer)._set_AttackActionRollPoint(value); }, 
                    (Agent self) => 
                    {return (self as global::AIPlayer)._get_AttackActionRollPoint(); }));
            // The "[]" entry gives trees element access by index on the list returned by the
            // getter. An index outside 0..Count-1 throws ArgumentOutOfRangeException, as List<int>
            // does.
            meta.RegisterMemberProperty(3627029812U, 
                new CMemberArrayItemProperty<int>("AttackActionRollPoint[]", (Agent self, int value, int index) => { (self as global::AIPlayer)._get_AttackActionRollPoint()[index] = value; }, 
                    (Agent self, int index) => 
                    {return (self as global::AIPlayer)._get_AttackActionRollPoint()[index]; }));
            meta.RegisterMemberProperty(2287770695U, 
                new CMemberProperty<Assets.Target.App.Game.AI.Actions.AIActionType>("CurrentActionType", (Agent self, Assets.Target.App.Game.AI.Actions.AIActionType value) => { (self as global::AIPlayer).CurrentActionType = value; }, 
                    (Agent self) => 
                    {return (self as global::AIPlayer).CurrentActionType; }));
            meta.RegisterMemberProperty(1375151562U, 
                new CMemberProperty<System.Collections.Generic.List<int>>("PaintActionRollPoint", (Agent self, System.Collections.Generic.List<int> value) => { (self as global::AIPlayer).PaintActionRollPoint = value; }, 
                    (Agent self) => 
                    {return (self as global::AIPlayer).PaintActionRollPoint; }));
            // Element access goes straight through the public member, so it needs the list to be
            // non-null before a tree indexes it.
            meta.RegisterMemberProperty(4195804865U, 
                new CMemberArrayItemProperty<int>("PaintActionRollPoint[]", (Agent self, int value, int index) => { (self as global::AIPlayer).PaintActionRollPoint[index] = value; }, 
                    (Agent self, int index) => 
                    {return (self as global::AIPlayer).PaintActionRollPoint[index]; }));
            meta.RegisterMemberProperty(368909914U, 
                new CMemberProperty<System.Collections.Generic.List<int>>("PaintedTileRatio", (Agent self, System.Collections.Generic.List<int> value) => { (self as global::AIPlayer).PaintedTileRatio = value; }, 
                    (Agent self) => 
                    {return (self as global::AIPlayer).PaintedTileRatio; }));
            // Same index rule as above: with a three-element list, only indices 0 to 2 are valid.
            meta.RegisterMemberProperty(976792880U, 
                new CMemberArrayItemProperty<int>("PaintedTileRatio[]", (Agent self, int value, int index) => { (self as global::AIPlayer).PaintedTileRatio[index] = value; }, 
                    (Agent self, int index) => 
                    {return (self as global::AIPlayer).PaintedTileRatio[index]; }));
            meta.RegisterMemberProperty(1001782366U, 
                new CMemberProperty<System.Collections.Generic.List<int>>("SearchEnemyRange", (Agent self, System.Collections.Generic.List<int> value) => { (self as global::AIPlayer)._set_SearchEnemyRange(value); }, 
                    (Agent self) => 
                    {return (self as global::AIPlayer)._get_SearchEnemyRange(); }));
            meta.RegisterMemberProperty(273728808U, 
                new CMemberArrayItemProperty<int>("SearchEnemyRange[]", (Agent self, int value, int index) => { (self as global::AIPlayer)._get_SearchEnemyRange()[index] = value; }, 
                    (Agent self, int index) => 
                    {return (self as global::AIPlayer)._get_SearchEnemyRange()[index]; }));
            // Method entries use a direct cast, so a wrong agent type throws InvalidCastException
            // here and not a null error. Void methods return nothing to the tree, and the typed
            // ones feed their float or bool result back.
            meta.RegisterMethod(4170290294U, new CAgentMethodVoid((Agent self) => ((global::AIPlayer)self).changeCurrentAction()));
            meta.RegisterMethod(950780549U, new CAgentMethod<float>((Agent self) => ((global::AIPlayer)self).CheckBulletPercent()));
            meta.RegisterMethod(1054489725U, new CAgentMethod<bool>((Agent self) => ((global::AIPlayer)self).IsDead()));
            meta.RegisterMethod(3476257442U, new CAgentMethod<bool>((Agent self) => ((global::AIPlayer)self).IsStandOnMyFaction()));
            meta.RegisterMethod(1045109914U, new CAgentStaticMethodVoid<string>((param0) => Agent.LogMessage(param0)));
            meta.RegisterMethod(747472047U, new CAgentMethod<bool>((Agent self) => ((global::AIPlayer)self).testCurrentAction()));
            meta.RegisterMethod(2521019022U, new CMethod_behaviac_Agent_VectorAdd());
            meta.RegisterMethod(2306090221U, new CMethod_behaviac_Agent_VectorClear());
            meta.RegisterMethod(3483755530U, new CMethod_behaviac_Agent_VectorContains());
            meta.RegisterMethod(505785840U, new CMethod_behaviac_Agent_VectorLength());
            meta.RegisterMethod(502968959U, new CMethod_behaviac_Agent_VectorRemove());
        }





        // Maps each C# type to the name that tree files use to refer to it. The base Agent is
        // registered first, ahead of the derived AIPlayer.
        AgentMeta.Register<Agent>("behaviac.Agent");
        AgentMeta.Register<global::AIPlayer>("AIPlayer");
        AgentMeta.Register<global::PlayerAction>("PlayerAction");
        // Each enum gets its matching comparer right after its name, so condition nodes can
        // compare values of that enum.
        behaviac.ComparerRegister.RegisterType<global::PlayerAction, CompareValue_PlayerAction>();
        AgentMeta.Register<global::TargetFaction>("TargetFaction");
        behaviac.ComparerRegister.RegisterType<global::TargetFaction, CompareValue_TargetFaction>();
        AgentMeta.Register<global::TargetType>("TargetType");
        behaviac.ComparerRegister.RegisterType<global::TargetType, CompareValue_TargetType>();
        AgentMeta.Register<global::FaceToType>("FaceToType");
        behaviac.ComparerRegister.RegisterType<global::FaceToType, CompareValue_FaceToType>();
        AgentMeta.Register<Assets.Target.App.Game.AI.Actions.AIActionType>("Assets.Target.App.Game.AI.Actions.AIActionType");
        behaviac.ComparerRegister.RegisterType<Assets.Target.App.Game.AI.Actions.AIActionType, CompareValue_Assets_Target_App_Game_AI_Actions_AIActionType>();

        // Binds the name "AIPlayer" to the AIPlayer type, so trees can refer to an instance by
        // that name.
        behaviac.Agent.RegisterInstanceName<global::AIPlayer>("AIPlayer");

        return true;
    }

    /// <summary>
    /// Reverses the type-name and instance-name registrations made in Load, using the same names.
    /// The meta tables and comparers are not touched here.
    /// </summary>
    public override bool UnLoad()
    {
        AgentMeta.UnRegister<Agent>("behaviac.Agent");
        AgentMeta.UnRegister<global::AIPlayer>("AIPlayer");
        AgentMeta.UnRegister<global::PlayerAction>("PlayerAction");
        AgentMeta.UnRegister<global::TargetFaction>("TargetFaction");
        AgentMeta.UnRegister<global::TargetType>("TargetType");
        AgentMeta.UnRegister<global::FaceToType>("FaceToType");
        AgentMeta.UnRegister<Assets.Target.App.Game.AI.Actions.AIActionType>("Assets.Target.App.Game.AI.Actions.AIActionType");

        behaviac.Agent.UnRegisterInstanceName<global::AIPlayer>("AIPlayer");

        return true;
    }

    /// <summary>
    /// Binds VectorAdd for trees. Load turns the two parameter strings into members, and Run
    /// resolves them against the running agent.
    /// </summary>
    class CMethod_behaviac_Agent_VectorAdd : CAgentMethodVoidBase
    {
        /// <summary>
        /// The list argument, parsed as an IList property.
        /// </summary>
        IInstanceMember _param0;
        /// <summary>
        /// The item to add, parsed as an untyped object so that any element type can be passed.
        /// </summary>
        IInstanceMember _param1;

        public CMethod_behaviac_Agent_VectorAdd() : base()
        {
        }

        /// <summary>
        /// Only base state is passed on. This constructor sets neither parameter member.
        /// </summary>
        public CMethod_behaviac_Agent_VectorAdd(CMethod_behaviac_Agent_VectorAdd rhs) : base(rhs)
        {
        }

        public override IMethod Clone()
        {
            return new CMethod_behaviac_Agent_VectorAdd(this);
        }

        /// <summary>
        /// Needs at least two parameter strings, since fewer throw IndexOutOfRangeException. The
        /// instance name is stored for the base class to use.
        /// </summary>
        public override void Load(string instance, string[] paramStrs)
        {
            _instance = instance;
            _param0 = AgentMeta.ParseProperty<System.Collections.IList>(paramStrs[0]);
            _param1 = AgentMeta.ParseProperty<System.Object>(paramStrs[1]);
        }

        /// <summary>
        /// Resolves both members for this agent on every call. If the first value is not an IList,
        /// the 'as' cast passes null to VectorAdd.
        /// </summary>
        public override void Run(Agent self)
        {
            Agent.VectorAdd(_param0.GetValueObject(self) as System.Collections.IList, _param1.GetValueObject(self));
        }
    }
    /// <summary>
    /// Binds VectorClear, which takes a single list parameter.
    /// </summary>
    class CMethod_behaviac_Agent_VectorClear : CAgentMethodVoidBase
    {
        IInstanceMember _param0;

        public CMethod_behaviac_Agent_VectorClear() : base()
        {
        }

        public CMethod_behaviac_Agent_VectorClear(CMethod_behaviac_Agent_VectorClear rhs) : base(rhs)
        {
        }

        public override IMethod Clone()
        {
            return new CMethod_behaviac_Agent_VectorClear(this);
        }

        /// <summary>
        /// Reads only paramStrs[0]; any further strings are ignored.
        /// </summary>
        public override void Load(string instance, string[] paramStrs)
        {
            _instance = instance;
            _param0 = AgentMeta.ParseProperty<System.Collections.IList>(paramStrs[0]);
        }

        public override void Run(Agent self)
        {
            Agent.VectorClear(_param0.GetValueObject(self) as System.Collections.IList);
        }
    }
    /// <summary>
    /// Unlike the void wrappers, this returns a bool. The result is written to _returnValue for the
    /// node that called it.
    /// </summary>
    class CMethod_behaviac_Agent_VectorContains : CAgentMethodBase<bool>
    {
        IInstanceMember _param0;
        IInstanceMember _param1;

        public CMethod_behaviac_Agent_VectorContains() : base()
        {
        }

        public CMethod_behaviac_Agent_VectorContains(CMethod_behaviac_Agent_VectorContains rhs) : base(rhs)
        {
        }

        public override IMethod Clone()
        {
            return new CMethod_behaviac_Agent_VectorContains(this);
        }

        /// <summary>
        /// Parses the list and the item to look for, so at least two parameter strings are needed.
        /// </summary>
        public override void Load(string instance, string[] paramStrs)
        {
            _instance = instance;
            _param0 = AgentMeta.ParseProperty<System.Collections.IList>(paramStrs[0]);
            _param1 = AgentMeta.ParseProperty<System.Object>(paramStrs[1]);
        }

        public override void Run(Agent self)
        {
            // Stores the result and does not return it. The caller reads it from _returnValue
            // after Run.
            _returnValue.value = Agent.VectorContains(_param0.GetValueObject(self) as System.Collections.IList, _param1.GetValueObject(self));
        }
    }
    /// <summary>
    /// Returns the list length as an int through _returnValue.
    /// </summary>
    class CMethod_behaviac_Agent_VectorLength : CAgentMethodBase<int>
    {
        IInstanceMember _param0;

        public CMethod_behaviac_Agent_VectorLength() : base()
        {
        }

        public CMethod_behaviac_Agent_VectorLength(CMethod_behaviac_Agent_VectorLength rhs) : base(rhs)
        {
        }

        public override IMethod Clone()
        {
            return new CMethod_behaviac_Agent_VectorLength(this);
        }

        public override void Load(string instance, string[] paramStrs)
        {
            _instance = instance;
            _param0 = AgentMeta.ParseProperty<System.Collections.IList>(paramStrs[0]);
        }

        public override void Run(Agent self)
        {
            // The length is computed again on each Run, so it follows any changes made to the list
            // between ticks.
            _returnValue.value = Agent.VectorLength(_param0.GetValueObject(self) as System.Collections.IList);
        }
    }
    /// <summary>
    /// Binds VectorRemove. Its parameters are the list and the item to remove, parsed the same way
    /// as for VectorAdd.
    /// </summary>
    class CMethod_behaviac_Agent_VectorRemove : CAgentMethodVoidBase
    {
        IInstanceMember _param0;
        IInstanceMember _param1;

        public CMethod_behaviac_Agent_VectorRemove() : base()
        {
        }

        public CMethod_behaviac_Agent_VectorRemove(CMethod_behaviac_Agent_VectorRemove rhs) : base(rhs)
        {
        }

        public override IMethod Clone()
        {
            return new CMethod_behaviac_Agent_VectorRemove(this);
        }

        public override void Load(string instance, string[] paramStrs)
        {
            _instance = instance;
            _param0 = AgentMeta.ParseProperty<System.Collections.IList>(paramStrs[0]);
            _param1 = AgentMeta.ParseProperty<System.Object>(paramStrs[1]);
        }

        /// <summary>
        /// Both values are looked up fresh on each call, so the removal acts on the list the agent
        /// holds at that moment.
        /// </summary>
        public override void Run(Agent self)
        {
            Agent.VectorRemove(_param0.GetValueObject(self) as System.Collections.IList, _param1.GetValueObject(self));
        }
    }
}
}
