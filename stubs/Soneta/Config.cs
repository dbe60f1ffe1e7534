// Plain stand-in for the ERP host: the config tree of Soneta.Config, kept in the database.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Config
{
    public enum CfgNodeType { Normal, System }
    public enum AttributeType { String, Boolean, Int, Percent }

    public class CfgManager
    {
        public CfgManager(Session session) { Root = session.Login.Database.Konfiguracja; }
        public CfgNode Root { get; }
    }

    public class CfgNode
    {
        public string Name { get; set; }
        public CfgNodeType Type { get; set; }
        public List<CfgNode> Nodes { get; set; } = new List<CfgNode>();
        public List<CfgAttribute> Attributes { get; set; } = new List<CfgAttribute>();

        public CfgNode FindSubNode(string name, bool create) =>
            Nodes.FirstOrDefault(n => n.Name == name) ?? (create ? AddNode(name, CfgNodeType.Normal) : null);

        public CfgNode AddNode(string name, CfgNodeType type)
        {
            var node = new CfgNode { Name = name, Type = type };
            Nodes.Add(node);
            return node;
        }

        public CfgAttribute FindAttribute(string name, bool create) =>
            Attributes.FirstOrDefault(a => a.Name == name) ?? (create ? AddAttribute(name, AttributeType.String, null) : null);

        public CfgAttribute AddAttribute(string name, AttributeType type, object value)
        {
            var attribute = new CfgAttribute { Name = name, Type = type, Value = value };
            Attributes.Add(attribute);
            return attribute;
        }
    }

    public class CfgAttribute
    {
        public string Name { get; set; }
        public AttributeType Type { get; set; }
        private object value;
        /// <summary>A text attribute keeps its value as text, as the ERP stores it.</summary>
        public object Value { get => value; set => this.value = Type == AttributeType.String ? value?.ToString() : value; }

        /// <summary>A value read from the data file gets back the type it was stored with.</summary>
        [OnDeserialized]
        internal void Typed(StreamingContext context)
        {
            if (Value != null && Type == AttributeType.Int) Value = System.Convert.ToInt32(Value);
            else if (Value != null && Type == AttributeType.Percent) Value = new Percent(System.Convert.ToDecimal(Value));
        }
    }
}
