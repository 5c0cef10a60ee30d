// A plain stand-in for the Unity engine: GameObject (Unity 3: `active` is the object's own flag).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool live, keepOnLoad, activeFlag = true;
		internal Func<GameObject> builder;

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			AddComponent(typeof(Transform));
			Host.Created(this);
			foreach (Type t in components) AddComponent(t);
		}

		/// <summary>
		/// Any value is kept in this stub; Unity accepts only layers 0 to 31 and reports an error
		/// for any other.
		/// </summary>
		public int layer { get; set; }

		public Transform transform { get { return (Transform)components[0]; } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		// Setting it sends OnEnable/OnDisable to the enabled behaviours of a live object.
		public bool active
		{
			get { return activeFlag; }
			set
			{
				if (activeFlag == value) return;
				activeFlag = value;
				if (!live) return;
				if (value) Host.Activate(this);
				else Host.Deactivate(this);
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		// Awake and OnEnable run at once when the object is live and active.
		public Component AddComponent(Type type)
		{
			// Only the first type of each RequireComponent is added in this stub; Unity also adds
			// its second and third types when they are set.
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			if (live && activeFlag) Host.Wake(c);
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Host.Message(new GameObject[] { this }, methodName, value, options);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }

		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			List<GameObject> list = new List<GameObject>();
			for (Transform t = transform; t != null; t = t.parent) list.Add(t.gameObject);
			Host.Message(list, methodName, value, options);
		}
	}
}
