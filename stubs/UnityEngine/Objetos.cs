// Stand-in for Unity's engine (UnityEngine): a plain object model written from what src/ calls,
// not Unity's code. Objects, components, the hierarchy and clones work; nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int proximoId;
        private int id = ++proximoId;
        private string nome;

        public virtual string name
        {
            get { return nome; }
            set { nome = value; }
        }

        public int GetInstanceID()
        {
            return id;
        }

        /// <summary>
        /// Clones the original's GameObject, components and children, under parent, and returns the
        /// clone's counterpart of original. The clone's name ends in "(Clone)".
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            Component componente = original as Component;
            GameObject origem = componente != null ? componente.gameObject : (GameObject)(Object)original;
            // Components are copied field by field without calling Awake, and references to
            // objects inside the original hierarchy still point at the originals. Unity calls
            // Awake on the copies of an active object and redirects such references to the copies.
            GameObject copia = origem.Clonar(parent);
            copia.name = origem.name + "(Clone)";
            if (componente != null)
            {
                return (T)(Object)copia.componentes[origem.componentes.IndexOf(componente)];
            }

            return (T)(Object)copia;
        }

        // Shallow copy with an id of its own.
        internal Object Copiar()
        {
            Object copia = (Object)MemberwiseClone();
            copia.id = ++proximoId;
            return copia;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> componentes = new List<Component>();
        private bool ativo = true;

        /// <summary>
        /// Unity gives a GameObject made this way a plain Transform. Here it is always a
        /// RectTransform.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform, so UI code finds one where it asks.
            transform = Ligar(new RectTransform());
        }

        public Transform transform { get; private set; }

        public bool activeSelf
        {
            get { return ativo; }
        }

        public void SetActive(bool value)
        {
            ativo = value;
        }

        /// <summary>
        /// Adds the component and, as Unity does, calls its Awake, private or not.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            if (transform is T existente)
            {
                return existente;
            }

            // Awake runs at once even on an inactive object. Unity defers it until the object
            // becomes active.
            T novo = Ligar(new T());
            MethodInfo awake = novo.GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (awake != null)
            {
                awake.Invoke(novo, null);
            }

            return novo;
        }

        public T GetComponent<T>()
        {
            for (int i = 0; i < componentes.Count; i++)
            {
                if (componentes[i] is T achado)
                {
                    return achado;
                }
            }

            return default(T);
        }

        private T Ligar<T>(T componente) where T : Component
        {
            componente.gameObject = this;
            componentes.Add(componente);
            return componente;
        }

        internal void Juntar<T>(List<T> lista, bool inativos)
        {
            if (!ativo && !inativos)
            {
                return;
            }

            for (int i = 0; i < componentes.Count; i++)
            {
                if (componentes[i] is T achado)
                {
                    lista.Add(achado);
                }
            }

            for (int i = 0; i < transform.filhos.Count; i++)
            {
                transform.filhos[i].gameObject.Juntar(lista, inativos);
            }
        }

        internal GameObject Clonar(Transform pai)
        {
            GameObject copia = (GameObject)Copiar();
            copia.componentes = new List<Component>();
            for (int i = 0; i < componentes.Count; i++)
            {
                copia.Ligar((Component)componentes[i].Copiar());
            }

            copia.transform = (Transform)copia.componentes[componentes.IndexOf(transform)];
            copia.transform.pai = null;
            copia.transform.filhos = new List<Transform>();
            copia.transform.SetParent(pai, false);
            for (int i = 0; i < transform.filhos.Count; i++)
            {
                transform.filhos[i].gameObject.Clonar(copia.transform);
            }

            return copia;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform atual = transform; atual != null; atual = atual.parent)
            {
                T achado = atual.gameObject.GetComponent<T>();
                if (achado != null)
                {
                    return achado;
                }
            }

            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T[] achados = GetComponentsInChildren<T>(false);
            return achados.Length > 0 ? achados[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> lista = new List<T>();
            gameObject.Juntar(lista, includeInactive);
            return lista.ToArray();
        }
    }

    public class Transform : Component
    {
        internal Transform pai;
        internal List<Transform> filhos = new List<Transform>();

        public Vector3 position { get; set; }

        public Transform parent
        {
            get { return pai; }
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (pai != null)
            {
                pai.filhos.Remove(this);
            }

            pai = p;
            if (p != null)
            {
                p.filhos.Add(this);
            }
        }

        // Direct child by name.
        public Transform Find(string n)
        {
            // Only direct children match, and the name is taken whole. Unity's Transform.Find also
            // follows a path written with "/".
            for (int i = 0; i < filhos.Count; i++)
            {
                if (filhos[i].name == n)
                {
                    return filhos[i];
                }
            }

            return null;
        }

        public void SetAsLastSibling()
        {
            if (pai != null)
            {
                pai.filhos.Remove(this);
                pai.filhos.Add(this);
            }
        }
    }

    // Layout values only; nothing is laid out.
    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, sizeDelta, anchoredPosition, offsetMin, offsetMax;
    }

    public class MonoBehaviour : Component
    {
        public void StartCoroutine(IEnumerator routine)
        {
            Time.Continuar(routine);
        }
    }
}
