// Unity'nin yerine geçen kitaplık (stand-in for the Unity engine): Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform, eşyordamlar (coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum Space { World, Self }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType t = RuntimeInitializeLoadType.AfterSceneLoad) { loadType = t; }
    }

    public class Object
    {
        internal bool yokEdildi;
        public virtual string name { get; set; }

        static bool Yok(Object o) => ReferenceEquals(o, null) || o.yokEdildi;
        // A destroyed object equals null and converts to false, as in Unity.
        public static implicit operator bool(Object o) => !Yok(o);
        public static bool operator ==(Object a, Object b)
        {
            bool ay = Yok(a), by = Yok(b);
            return ay || by ? ay && by : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object b ? this == b : o == null && Yok(this);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object o) { if (o) Motor.YokEt(o); }
        /// <summary>
        /// Does nothing in this stub; in Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
        public static T Instantiate<T>(T asil) where T : Object
        {
            // Only a GameObject is cloned here, and any other Object throws NotSupportedException.
            // Unity also accepts a component, clones its whole GameObject and returns the copied
            // component.
            if (asil is GameObject go) return go.Kopya(null) as T;
            throw new NotSupportedException("Instantiate: " + asil.GetType().Name);
        }
        /// <summary>
        /// The sort mode argument is ignored in this stub, so the InstanceID order that Unity
        /// applies is never used.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sira) where T : Object =>
            Motor.Nesneler.Where(g => g.activeInHierarchy).SelectMany(g => g.bilesenler).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> bilesenler = new List<Component>();
        bool aktif = true;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string ad)
        {
            name = ad;
            transform = new Transform { gameObject = this };
            bilesenler.Add(transform);
            Motor.Nesneler.Add(this);
        }

        public bool activeSelf => aktif;
        public bool activeInHierarchy => aktif && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool deger)
        {
            if (aktif == deger) return;
            var davranislar = GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.enabled && b.gameObject.activeInHierarchy).ToList();
            if (!deger) foreach (var b in davranislar) { b.Cagir("OnDisable"); Motor.EsyordamDurdur(b); }
            aktif = deger;
            if (deger) foreach (var b in GetComponentsInChildren<MonoBehaviour>(true).Where(b => b.enabled && b.gameObject.activeInHierarchy)) b.Uyandir();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type tur)
        {
            var c = (Component)Activator.CreateInstance(tur, true);
            c.gameObject = this;
            bilesenler.Add(c);
            c.Eklendi();
            return c;
        }

        public T GetComponent<T>() => bilesenler.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type tur) => bilesenler.FirstOrDefault(tur.IsInstanceOfType);
        public T[] GetComponentsInChildren<T>(bool etkisizDe = false)
        {
            var liste = new List<T>();
            Topla(transform, etkisizDe, liste);
            return liste.ToArray();
        }
        static void Topla<T>(Transform t, bool etkisizDe, List<T> liste)
        {
            if (!etkisizDe && !t.gameObject.activeInHierarchy) return;
            liste.AddRange(t.gameObject.bilesenler.OfType<T>());
            foreach (Transform c in t) Topla(c, etkisizDe, liste);
        }

        /// <summary>Etkin nesneler arasında ada göre ilk nesne.</summary>
        public static GameObject Find(string ad) => Motor.Nesneler.FirstOrDefault(g => !g.yokEdildi && g.name == ad && g.activeInHierarchy);

        internal GameObject Kopya(Transform ebeveyn)
        {
            var k = new GameObject(name + (ebeveyn == null ? "(Clone)" : "")) { layer = layer, tag = tag, aktif = aktif };
            k.transform.SetParent(ebeveyn, false);
            k.transform.localPosition = transform.localPosition;
            k.transform.localRotation = transform.localRotation;
            k.transform.localScale = transform.localScale;
            foreach (var c in bilesenler)
                if (!(c is Transform)) { var y = c.Klonla(); y.gameObject = k; k.bilesenler.Add(y); }
            foreach (Transform c in transform) c.gameObject.Kopya(k.transform);
            return k;
        }
    }

    public class Component : Object
    {
        GameObject go;
        public GameObject gameObject { get => go; internal set => go = value; }
        public Transform transform => go.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool etkisizDe = false) => go.GetComponentsInChildren<T>(etkisizDe);
        internal virtual void Eklendi() { }
        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the clone shares lists, arrays and other
        /// referenced objects with the original. Unity's Instantiate copies serialized fields and
        /// remaps references into the new hierarchy.
        /// </summary>
        internal Component Klonla() { var c = (Component)MemberwiseClone(); c.yokEdildi = false; return c; }
    }

    public class Behaviour : Component
    {
        bool acik = true;
        public bool enabled
        {
            get => acik;
            set
            {
                if (acik == value) return;
                acik = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy) mb.Cagir(value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool basladi, uyandi;
        static readonly Dictionary<(Type, string), MethodInfo> mesajlar = new Dictionary<(Type, string), MethodInfo>();

        internal override void Eklendi()
        {
            Motor.Davranislar.Add(this);
            if (gameObject.activeInHierarchy) Uyandir();
        }
        internal void Uyandir()
        {
            if (!uyandi) { uyandi = true; Cagir("Awake"); }
            Cagir("OnEnable");
        }

        /// <summary>Unity'nin ileti çağrısı: sınıfın (özel olsa da) bu adlı yöntemi varsa.</summary>
        internal void Cagir(string ileti)
        {
            var tur = GetType();
            if (!mesajlar.TryGetValue((tur, ileti), out var y))
            {
                for (var t = tur; y == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    y = t.GetMethod(ileti, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                mesajlar[(tur, ileti)] = y;
            }
            if (y == null) return;
            try { y.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        public Coroutine StartCoroutine(IEnumerator e) => Motor.EsyordamBaslat(this, e);
        public void StopCoroutine(Coroutine c) { if (c != null) c.bitti = true; }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float sure;
        public WaitForSeconds(float sn) { sure = sn; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour sahip;
        readonly IEnumerator adimlar;
        internal bool bitti, kareSonu;
        internal int kare;
        internal double uyan = double.MinValue;
        internal AsyncOperation islem;
        internal Coroutine(MonoBehaviour m, IEnumerator e) { sahip = m; adimlar = e; }

        /// <summary>Bir sonraki yield'e kadar yürütür.</summary>
        internal void Ilerle()
        {
            kareSonu = false; islem = null;
            try { bitti = !adimlar.MoveNext(); }
            catch (Exception x) { Debug.LogException(x); bitti = true; }
            if (bitti) return;
            switch (adimlar.Current)
            {
                case WaitForSeconds w: uyan = Motor.Zaman + w.sure; break;
                case WaitForEndOfFrame _: kareSonu = true; break;
                case AsyncOperation a: islem = a; break;
            }
        }
        internal bool Hazir => !kareSonu && Motor.Zaman >= uyan && (islem == null || islem.isDone);
    }

    public class Transform : Component, IEnumerable
    {
        Vector3 lp, ls = Vector3.one;
        Quaternion lr = Quaternion.identity;
        Transform ebeveyn;
        readonly List<Transform> cocuklar = new List<Transform>();

        public Transform parent { get => ebeveyn; set => SetParent(value, true); }
        public void SetParent(Transform p, bool dunyaKalsin = true)
        {
            Vector3 wp = position, wsc = lossyScale;
            Quaternion wr = rotation;
            ebeveyn?.cocuklar.Remove(this);
            ebeveyn = p;
            p?.cocuklar.Add(this);
            if (!dunyaKalsin) return;
            position = wp; rotation = wr;
            Vector3 ps = p == null ? Vector3.one : p.lossyScale;
            ls = new Vector3(wsc.x / ps.x, wsc.y / ps.y, wsc.z / ps.z);
        }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 position
        {
            get => ebeveyn == null ? lp : ebeveyn.TransformPoint(lp);
            set => lp = ebeveyn == null ? value : ebeveyn.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => ebeveyn == null ? lr : ebeveyn.rotation * lr;
            set => lr = ebeveyn == null ? value : Quaternion.Inverse(ebeveyn.rotation) * value;
        }
        public Vector3 lossyScale => ebeveyn == null ? ls : Vector3.Scale(ebeveyn.lossyScale, ls);
        public Matrix4x4 localToWorldMatrix => ebeveyn == null ? Matrix4x4.TRS(lp, lr, ls) : ebeveyn.localToWorldMatrix * Matrix4x4.TRS(lp, lr, ls);
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 InverseTransformPoint(Vector3 p) => localToWorldMatrix.inverse.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void Rotate(Vector3 aci, Space uzay = Space.Self)
        {
            if (uzay == Space.Self) lr = lr * Quaternion.Euler(aci);
            else rotation = Quaternion.Euler(aci) * rotation;
        }
        public void RotateAround(Vector3 nokta, Vector3 eksen, float aci)
        {
            var q = Quaternion.AngleAxis(aci, eksen);
            position = nokta + q * (position - nokta);
            rotation = q * rotation;
        }

        /// <summary>Ada (ya da "a/b" yoluna) göre alt nesne; etkisizler de sayılır.</summary>
        public Transform Find(string ad)
        {
            Transform t = this;
            foreach (var parca in ad.Split('/'))
            {
                t = t.cocuklar.FirstOrDefault(c => c.name == parca);
                if (t == null) return null;
            }
            return t;
        }
        public IEnumerator GetEnumerator() => cocuklar.ToList().GetEnumerator();
    }
}
