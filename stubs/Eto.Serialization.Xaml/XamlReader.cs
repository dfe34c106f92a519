// Stand-in for Eto.Serialization.Xaml's XamlReader: loads the embedded <Namespace>.<Class>.xeto into an existing instance.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Eto.Serialization.Xaml
{
	public static class XamlReader
	{
		const string EtoNamespace = "http://schema.picoe.ca/eto.forms";
		const string XNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";
		const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const BindingFlags PublicInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;

		/// <summary>The most derived declaration of a member, so a member hidden with "new" is not ambiguous.</summary>
		static TMember Member<TMember>(Type type, Func<Type, TMember> find) where TMember : MemberInfo
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				var member = find(t);
				if (member != null)
					return member;
			}
			return null;
		}

		/// <summary>
		/// Reads the embedded resource "&lt;Namespace&gt;.&lt;Class&gt;.xeto" of T from T's assembly, builds its
		/// element tree into <paramref name="instance"/>, assigns named elements to the same-named
		/// property or field and, once the tree is complete, wires event attributes to instance methods.
		/// </summary>
		public static T Load<T>(T instance)
		{
			var type = typeof(T) == typeof(object) ? instance.GetType() : typeof(T);
			var resourceName = type.FullName + ".xeto";
			XDocument doc;
			using (var stream = type.Assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
					throw new InvalidOperationException("Embedded resource '" + resourceName + "' not found in " + type.Assembly.GetName().Name);
				doc = XDocument.Load(stream);
			}
			var context = new Context { Instance = instance, Assembly = type.Assembly };
			context.Fill(instance, doc.Root);
			foreach (var wire in context.Events)
				wire();
			return instance;
		}

		class Context
		{
			public object Instance;
			public Assembly Assembly;
			public readonly List<Action> Events = new List<Action>();

			public object Create(XElement element)
			{
				var obj = Activator.CreateInstance(ResolveType(element.Name));
				Fill(obj, element);
				return obj;
			}

			public void Fill(object obj, XElement element)
			{
				var init = obj as ISupportInitialize;
				init?.BeginInit();
				var type = obj.GetType();
				string name = null;
				foreach (var attr in element.Attributes())
				{
					if (attr.IsNamespaceDeclaration)
						continue;
					if (attr.Name.NamespaceName == XNamespace)
					{
						if (attr.Name.LocalName == "Name")
							name = attr.Value;
						continue;
					}
					if (attr.Name.NamespaceName.Length != 0)
						continue;
					var ev = Member(type, t => t.GetEvent(attr.Name.LocalName, PublicInstance));
					if (ev != null)
					{
						var target = obj;
						var methodName = attr.Value;
						Events.Add(() => ev.AddEventHandler(target, CreateHandler(ev.EventHandlerType, methodName)));
						continue;
					}
					var prop = Member(type, t => t.GetProperty(attr.Name.LocalName, PublicInstance));
					if (prop == null || !prop.CanWrite)
						throw new InvalidOperationException("'" + type.Name + "' has no settable property or event '" + attr.Name.LocalName + "'");
					try
					{
						prop.SetValue(obj, ConvertString(attr.Value, prop.PropertyType));
					}
					catch (Exception ex)
					{
						throw new InvalidOperationException("Cannot set " + type.Name + "." + prop.Name + " to '" + attr.Value + "': " + ex.Message, ex);
					}
					if (attr.Name.LocalName == "ID")
						name = name ?? attr.Value;
				}
				if (name != null)
				{
					var idProp = Member(type, t => t.GetProperty("ID", PublicInstance));
					if (idProp != null && idProp.CanWrite && idProp.PropertyType == typeof(string))
						idProp.SetValue(obj, name);
					AssignNamed(name, obj);
				}

				foreach (var node in element.Nodes())
				{
					var child = node as XElement;
					if (child != null && child.Name.LocalName.Contains('.'))
					{
						var propName = child.Name.LocalName.Substring(child.Name.LocalName.IndexOf('.') + 1);
						var prop = Member(type, t => t.GetProperty(propName, PublicInstance)) ?? throw new InvalidOperationException("'" + type.Name + "' has no property '" + propName + "'");
						foreach (var value in child.Elements())
							SetOrAdd(obj, prop, Create(value));
					}
					else if (child != null)
						SetOrAdd(obj, ContentProperty(type), Create(child));
					else if (node is XText text && !string.IsNullOrWhiteSpace(text.Value))
						SetOrAdd(obj, ContentProperty(type), text.Value.Trim());
				}
				init?.EndInit();
			}

			static PropertyInfo ContentProperty(Type type)
			{
				ContentPropertyAttribute attr = null;
				for (var t = type; t != null && attr == null; t = t.BaseType)
					attr = (ContentPropertyAttribute)Attribute.GetCustomAttribute(t, typeof(ContentPropertyAttribute), false);
				if (attr == null)
					throw new InvalidOperationException("'" + type.Name + "' takes no content");
				return Member(type, t => t.GetProperty(attr.Name, PublicInstance));
			}

			static void SetOrAdd(object obj, PropertyInfo prop, object value)
			{
				var itemType = CollectionItemType(prop.PropertyType);
				if (itemType != null && !prop.PropertyType.IsInstanceOfType(value))
				{
					var collection = prop.GetValue(obj);
					typeof(ICollection<>).MakeGenericType(itemType).GetMethod("Add").Invoke(collection, new[] { ConvertObject(value, itemType) });
				}
				else
					prop.SetValue(obj, value is string s ? ConvertString(s, prop.PropertyType) : ConvertObject(value, prop.PropertyType));
			}

			static Type CollectionItemType(Type type)
			{
				if (type == typeof(string))
					return null;
				var collection = type.GetInterfaces().Concat(new[] { type })
					.FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
				return collection?.GetGenericArguments()[0];
			}

			static object ConvertObject(object value, Type target)
			{
				if (value == null || target.IsInstanceOfType(value))
					return value;
				var op = target.GetMethods(BindingFlags.Public | BindingFlags.Static)
					.Where(m => m.Name == "op_Implicit" && m.ReturnType == target && m.GetParameters()[0].ParameterType.IsInstanceOfType(value))
					.OrderBy(m => m.GetParameters()[0].ParameterType == typeof(object) ? 1 : 0)
					.FirstOrDefault();
				if (op != null)
					return op.Invoke(null, new[] { value });
				var converter = System.ComponentModel.TypeDescriptor.GetConverter(target);
				if (converter.CanConvertFrom(value.GetType()))
					return converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
				throw new InvalidOperationException("Cannot use a '" + value.GetType().Name + "' as '" + target.Name + "'");
			}

			static object ConvertString(string value, Type target)
			{
				if (target == typeof(string) || target == typeof(object))
					return value;
				var type = Nullable.GetUnderlyingType(target) ?? target;
				if (type.IsEnum)
					return Enum.Parse(type, value, true);
				if (type.IsPrimitive || type == typeof(decimal))
					return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
				return ConvertObject(value, type);
			}

			void AssignNamed(string name, object value)
			{
				for (var t = Instance.GetType(); t != null; t = t.BaseType)
				{
					var prop = t.GetProperty(name, AnyInstance);
					if (prop != null && prop.CanWrite && prop.PropertyType.IsInstanceOfType(value))
					{
						prop.SetValue(Instance, value);
						return;
					}
					var field = t.GetField(name, AnyInstance);
					if (field != null && field.FieldType.IsInstanceOfType(value))
					{
						field.SetValue(Instance, value);
						return;
					}
				}
			}

			Delegate CreateHandler(Type delegateType, string methodName)
			{
				for (var t = Instance.GetType(); t != null; t = t.BaseType)
				{
					foreach (var method in t.GetMethods(AnyInstance).Where(m => m.Name == methodName))
					{
						var handler = Delegate.CreateDelegate(delegateType, Instance, method, false);
						if (handler != null)
							return handler;
					}
				}
				throw new InvalidOperationException("No method '" + methodName + "' on '" + Instance.GetType().Name + "' fits " + delegateType.Name);
			}

			Type ResolveType(XName name)
			{
				Type type = null;
				var ns = name.NamespaceName;
				if (ns == EtoNamespace || ns.Length == 0)
				{
					var eto = typeof(Forms.Control).Assembly;
					type = eto.GetType("Eto.Forms." + name.LocalName) ?? eto.GetType("Eto.Drawing." + name.LocalName) ?? eto.GetType("Eto." + name.LocalName);
				}
				else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
				{
					var parts = ns.Substring("clr-namespace:".Length).Split(';');
					var typeName = parts[0] + "." + name.LocalName;
					var asmPart = parts.Skip(1).FirstOrDefault(p => p.StartsWith("assembly=", StringComparison.Ordinal));
					var asm = asmPart == null ? Assembly : Assembly.Load(asmPart.Substring("assembly=".Length));
					type = asm.GetType(typeName);
				}
				return type ?? throw new InvalidOperationException("Unknown element '" + name + "'");
			}
		}
	}
}
