// Stand-in for the Codeplex.Data.DynamicJson library, which the package registry here does not
// serve. It holds only what UtilityClass.UpdateInfo calls; the parsing is handed on to
// System.Runtime.Serialization.Json.
using System.Dynamic;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Codeplex.Data
{
    public class DynamicJson : DynamicObject
    {
        private readonly XElement _element;

        private DynamicJson(XElement element)
        {
            _element = element;
        }

        public static dynamic Parse(string json)
        {
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(Encoding.UTF8.GetBytes(json), XmlDictionaryReaderQuotas.Max))
            {
                return new DynamicJson(XElement.Load(reader));
            }
        }

        // info.name: the member's text.
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var member = _element.Element(binder.Name);
            result = member == null ? null : member.Value;
            return member != null;
        }

        // info.name(): whether the object has that member.
        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            result = _element.Element(binder.Name) != null;
            return true;
        }
    }
}
