// Stand-in for the behaviac runtime: the meta the designer exports (BehaviorLoaderImplement registers it):
// agent metas with their member properties and methods, the registered type names, and the comparers of
// the exported enum types. Only the member properties are kept: the generated nodes call the agents'
// methods and compare values themselves, so nothing looks up a method, a type name or a comparer.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace behaviac
{
    public abstract class BehaviorLoader
    {
        public abstract bool Load();
        public abstract bool UnLoad();
    }

    public interface IInstanceMember
    {
        object GetValueObject(Agent self);
    }

    public interface IProperty
    {
        string Name { get; }
    }

    public interface IMethod
    {
    }

    public class AgentMeta
    {
        public static uint TotalSignature;
        public static Dictionary<uint, AgentMeta> _AgentMetas_ = new Dictionary<uint, AgentMeta>();

        readonly Dictionary<uint, IProperty> m_memberProperties = new Dictionary<uint, IProperty>();

        /// <summary>
        /// The signature is ignored, while behaviac's AgentMeta keeps it.
        /// </summary>
        public AgentMeta(uint signature)
        {
        }

        public void RegisterMemberProperty(uint propId, IProperty property)
        {
            m_memberProperties[propId] = property;
        }

        public void RegisterMethod(uint methodId, IMethod method)
        {
        }

        public static void Register<T>(string typeName)
        {
        }

        public static void UnRegister<T>(string typeName)
        {
        }

        /// <summary>A method parameter: the member property of that name, or else a constant of type T.</summary>
        public static IInstanceMember ParseProperty<T>(string value)
        {
            foreach (AgentMeta meta in _AgentMetas_.Values)
            {
                foreach (IProperty property in meta.m_memberProperties.Values)
                {
                    IInstanceMember member = property as IInstanceMember;
                    if (member != null && property.Name == value)
                    {
                        return member;
                    }
                }
            }

            T constant = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            return new CInstanceConst<T>(constant);
        }

        /// <summary>The member property registered under that id (ids are made from the names).</summary>
        internal static IProperty FindMemberProperty(uint propId, string name)
        {
            foreach (AgentMeta meta in _AgentMetas_.Values)
            {
                IProperty property;
                if (meta.m_memberProperties.TryGetValue(propId, out property) && property.Name == name)
                {
                    return property;
                }
            }
            return null;
        }
    }

    public class CInstanceConst<T> : IInstanceMember
    {
        public T value;

        public CInstanceConst(T value)
        {
            this.value = value;
        }

        public object GetValueObject(Agent self)
        {
            return value;
        }
    }

    public class CMemberProperty<T> : IProperty, IInstanceMember
    {
        readonly string m_name;
        readonly Action<Agent, T> m_setter;
        readonly Func<Agent, T> m_getter;

        public CMemberProperty(string name, Action<Agent, T> setter, Func<Agent, T> getter)
        {
            m_name = name;
            m_setter = setter;
            m_getter = getter;
        }

        public string Name
        {
            get { return m_name; }
        }

        public void SetValue(Agent self, T value)
        {
            m_setter(self, value);
        }

        public object GetValueObject(Agent self)
        {
            return m_getter(self);
        }
    }

    /// <summary>An item of an array member: no node reads or sets one, only its name is kept.</summary>
    public class CMemberArrayItemProperty<T> : IProperty
    {
        readonly string m_name;

        public CMemberArrayItemProperty(string name, Action<Agent, T, int> setter, Func<Agent, int, T> getter)
        {
            m_name = name;
        }

        public string Name
        {
            get { return m_name; }
        }
    }

    public abstract class CAgentMethodVoidBase : IMethod
    {
        protected string _instance = "Self";

        protected CAgentMethodVoidBase()
        {
        }

        protected CAgentMethodVoidBase(CAgentMethodVoidBase rhs)
        {
            _instance = rhs._instance;
        }

        public abstract IMethod Clone();

        public virtual void Load(string instance, string[] paramStrs)
        {
            _instance = instance;
        }

        public abstract void Run(Agent self);
    }

    /// <summary>A method with a result: Run keeps it in _returnValue.</summary>
    public abstract class CAgentMethodBase<T> : IMethod, IInstanceMember
    {
        protected string _instance = "Self";
        protected CInstanceConst<T> _returnValue;

        protected CAgentMethodBase()
        {
            _returnValue = new CInstanceConst<T>(default(T));
        }

        protected CAgentMethodBase(CAgentMethodBase<T> rhs)
        {
            _instance = rhs._instance;
            _returnValue = new CInstanceConst<T>(rhs._returnValue.value);
        }

        public abstract IMethod Clone();

        public virtual void Load(string instance, string[] paramStrs)
        {
            _instance = instance;
        }

        public abstract void Run(Agent self);

        public object GetValueObject(Agent self)
        {
            Run(self);
            return _returnValue.value;
        }
    }

    public class CAgentMethod<T> : CAgentMethodBase<T>
    {
        readonly Func<Agent, T> m_method;

        public CAgentMethod(Func<Agent, T> method)
        {
            m_method = method;
        }

        CAgentMethod(CAgentMethod<T> rhs) : base(rhs)
        {
            m_method = rhs.m_method;
        }

        public override IMethod Clone()
        {
            return new CAgentMethod<T>(this);
        }

        public override void Run(Agent self)
        {
            _returnValue.value = m_method(self);
        }
    }

    public class CAgentMethodVoid : CAgentMethodVoidBase
    {
        readonly Action<Agent> m_method;

        public CAgentMethodVoid(Action<Agent> method)
        {
            m_method = method;
        }

        CAgentMethodVoid(CAgentMethodVoid rhs) : base(rhs)
        {
            m_method = rhs.m_method;
        }

        public override IMethod Clone()
        {
            return new CAgentMethodVoid(this);
        }

        public override void Run(Agent self)
        {
            m_method(self);
        }
    }

    public class CAgentStaticMethodVoid<P1> : CAgentMethodVoidBase
    {
        readonly Action<P1> m_method;
        IInstanceMember m_param1;

        public CAgentStaticMethodVoid(Action<P1> method)
        {
            m_method = method;
        }

        CAgentStaticMethodVoid(CAgentStaticMethodVoid<P1> rhs) : base(rhs)
        {
            m_method = rhs.m_method;
            m_param1 = rhs.m_param1;
        }

        public override IMethod Clone()
        {
            return new CAgentStaticMethodVoid<P1>(this);
        }

        public override void Load(string instance, string[] paramStrs)
        {
            _instance = instance;
            m_param1 = AgentMeta.ParseProperty<P1>(paramStrs[0]);
        }

        public override void Run(Agent self)
        {
            m_method((P1)m_param1.GetValueObject(self));
        }
    }

    /// <summary>The comparer of an exported type: Equal, NotEqual, Greater, ... as the designer generated them.</summary>
    public abstract class ICompareValue<T>
    {
        public abstract bool Equal(T lhs, T rhs);
        public abstract bool NotEqual(T lhs, T rhs);
        public abstract bool Greater(T lhs, T rhs);
        public abstract bool GreaterEqual(T lhs, T rhs);
        public abstract bool Less(T lhs, T rhs);
        public abstract bool LessEqual(T lhs, T rhs);
    }

    public static class ComparerRegister
    {
        public static void RegisterType<T, TCOMPARER>() where TCOMPARER : ICompareValue<T>, new()
        {
        }
    }
}
