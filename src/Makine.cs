/*
 * Moves a hair clipper over the head collider on layer KAFA_KATMANI and cuts hair in SacMaske
 * where its tip touches. Kur must run first, because it sets the camera, the sound and the
 * particles that Update uses every frame. Each frame Update picks a surface point: AnaHedef takes
 * it from drag or key input, and YardimciHedef, on a helper, wanders toward points that still have
 * hair. Yerlestir then poses the device on that point, Update eases it there, and KafadanCikar
 * pushes it out of the head. The frame ends by setting Kesiyor, cutting along the path since the
 * last cut, and driving particles, vibration and sound. nokta and normal carry the driven point
 * between frames, and Temas carries the last contact.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Berber
{
    /// <summary>
    /// Berber makinesi. Kafanın yüzeyinde gezer, temas ettiği yerde saçı keser;
    /// kesip kesmediği Makine.Kesiyor ile belirlenir.
    /// </summary>
    public class Makine : MonoBehaviour
    {
        public static Makine Ana;
        public const int KAFA_KATMANI = 6;

        /// <summary>
        /// Local offset of the cutting tip. It places the particle emitter, finds the tip's world
        /// position in Update, and sets the offset that Yerlestir subtracts.
        /// </summary>
        private static readonly Vector3 UC = new Vector3(0f, 0.156f, 0.006f);
        /// <summary>
        /// Local sample points along the body. KafadanCikar tests each one against the head
        /// surface.
        /// </summary>
        private static readonly Vector3[] DENETIM = new Vector3[]
        {
            new Vector3(0f, 0.156f, 0.008f),
            new Vector3(-0.024f, 0.155f, 0.008f),
            new Vector3(0.024f, 0.155f, 0.008f),
            new Vector3(0f, 0.11f, 0.02f),
            new Vector3(0f, 0.06f, 0.02f),
            new Vector3(0f, 0f, 0.02f),
            new Vector3(0f, -0.07f, 0.01f),
        };
        /// <summary>
        /// Cut radius before scaling, so the actual cap used in Update is 0.019 * Olcek.
        /// </summary>
        private const float TABAN_YARICAP = 0.019f;
        public float Olcek = 1f;

        public bool Kesiyor { get; private set; }
        public Vector3 Temas { get; private set; }
        public Vector3 UstNokta { get { return transform.position + Vector3.up * (0.07f * Olcek); } }

        private Camera kam;
        private Transform kesici;
        private Vector3 kesiciYer;
        private Vector3 hedefP;
        private Quaternion hedefR;
        private Vector3 bekleP, sonKesim;
        private Quaternion bekleR;
        private bool sonVar;
        private float titreme;
        private float ses;
        private AudioSource vizilti;
        private ParticleSystem kirpinti;
        public bool yardimci;
        public static bool GirisKapali;

        public void Kur(Camera c, Material kirpintiMalz)
        {
            kam = c;
            if (!yardimci) Ana = this;
            // Searches the whole hierarchy, so the plate may sit at any depth. Its rest position
            // is stored so the vibration in Update offsets from a fixed point and does not build
            // up over frames.
            kesici = Bul(transform, name + "_Kesici_Plaka");
            if (kesici) kesiciYer = kesici.localPosition;
            // Starting at the rest pose means the first eased move in Update begins from a settled
            // place. The rest pose is computed only here, from the camera as it is at this moment.
            BeklemeYeri(out bekleP, out bekleR);
            transform.SetPositionAndRotation(bekleP, bekleR);
            hedefP = bekleP; hedefR = bekleR;

            // The loop plays from the start at volume 0, and Update raises the volume later.
            vizilti = gameObject.AddComponent<AudioSource>();
            vizilti.clip = Sesler.Vizilti();
            vizilti.loop = true; vizilti.volume = 0f; vizilti.spatialBlend = 0f;
            vizilti.Play();
            if (yardimci) vizilti.pitch = 1.12f;

            kirpinti = KirpintiKur(kirpintiMalz);
        }

        /// <summary>
        /// Depth-first search in pre-order that returns the first transform whose name matches
        /// exactly, or null.
        /// </summary>
        private static Transform Bul(Transform k, string ad)
        {
            if (k.name == ad) return k;
            foreach (Transform c in k) { var b = Bul(c, ad); if (b) return b; }
            return null;
        }

        private ParticleSystem KirpintiKur(Material m)
        {
            var go = new GameObject("Kirpinti");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = UC;
            var ps = go.AddComponent<ParticleSystem>();
            // The system is stopped and cleared first because Unity only accepts a new duration
            // while a particle system is stopped.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.duration = 1f; main.loop = true;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.1f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.05f, 0.35f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.0025f, 0.0055f);
            main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI * 2f);
            main.gravityModifier = 0.55f;
            // World simulation space leaves the clippings where they were cut instead of dragging
            // them along with the device.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 600;
            main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.10f, 0.07f, 0.05f), new Color(0.22f, 0.16f, 0.11f));
            // Emission starts at zero, and Update switches it on only while cutting over hair.
            var em = ps.emission; em.rateOverTime = 0f;
            var sh = ps.shape; sh.shapeType = ParticleSystemShapeType.Sphere; sh.radius = 0.012f;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = m;
            r.renderMode = ParticleSystemRenderMode.Stretch;
            r.lengthScale = 2.5f; r.velocityScale = 0.02f;
            ps.Play();
            return ps;
        }

        private Vector3 nokta, normal;
        private bool noktaVar;
        public Vector3 Nokta { get { return nokta; } }
        public bool NoktaVar { get { return noktaVar; } }
        /// <summary>
        /// Scale actually applied to the model. At Olcek 1 it is 0.62, and the same factor scales
        /// the surface offsets in Yerlestir and Update.
        /// </summary>
        private float O { get { return Olcek * BOY; } }
        private const float HIZ = 0.24f;

        // Dokunma, fare ve klavyeden gelen sürükleme girdisi.
        private Vector2 GirisAl()
        {
            // Returns this frame's pointer movement in pixels. A touch takes priority over the
            // mouse, and the mouse counts only while the left button is held and the app has
            // focus.
            if (GirisKapali) return Vector2.zero;
            Vector2 yon = Vector2.zero;
            var kb = Keyboard.current; var m = Mouse.current; var d = Touchscreen.current;
            if (d != null && d.primaryTouch.press.isPressed)
                yon += d.primaryTouch.delta.ReadValue();
            else if (m != null && m.leftButton.isPressed && Application.isFocused)
                yon += m.delta.ReadValue();
            if (kb != null)
            {
                var v = Vector2.zero;
                if (kb.aKey.isPressed || kb.leftArrowKey.isPressed) v.x -= 1;
                if (kb.dKey.isPressed || kb.rightArrowKey.isPressed) v.x += 1;
                if (kb.wKey.isPressed || kb.upArrowKey.isPressed) v.y += 1;
                if (kb.sKey.isPressed || kb.downArrowKey.isPressed) v.y -= 1;
                // Keys add a screen-relative speed of 0.38 screen heights per second. On a
                // 1080-pixel-high screen that is about 410 pixels per second, times the frame
                // time.
                if (v != Vector2.zero) yon += v.normalized * Screen.height * 0.38f * Time.unscaledDeltaTime;
            }
            return yon;
        }

        private const float BOY = 0.62f;
        /// <summary>
        /// Finds the head surface in a direction from the head centre. It casts inward from 0.4
        /// units out, so the direction does not need to be normalised.
        /// </summary>
        private bool Yuzey(Vector3 yon, out RaycastHit h)
        {
            Vector3 m = KafaMerkezi();
            yon.Normalize();
            float alt = SacMaske.Ornek ? SacMaske.Ornek.AltSinir - 0.04f : -0.3f;
            // Directions lower than alt are raised to y = alt while keeping their horizontal
            // heading, and the result stays unit length. For example, with alt -0.3 the horizontal
            // part becomes about 0.954. A direction with almost no horizontal part uses
            // Vector3.back instead.
            if (yon.y < alt)
            {
                var q = new Vector3(yon.x, 0, yon.z);
                q = q.sqrMagnitude > 1e-6f ? q.normalized : Vector3.back;
                yon = q * Mathf.Sqrt(1 - alt * alt) + Vector3.up * alt;
            }
            return Physics.Raycast(m + yon * 0.4f, -yon, out h, 0.4f, 1 << KAFA_KATMANI, QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// Jumps the driven point to the surface in the given direction. Updating sonHareket counts
        /// the jump as movement, so cutting is allowed for the next 0.25 s.
        /// </summary>
        public void Git(Vector3 yon)
        {
            RaycastHit h;
            if (Yuzey(yon, out h))
            {
                nokta = h.point; normal = h.normal; noktaVar = true;
                sonHareket = Time.time;
            }
        }

        private Vector3 harYon = Vector3.zero;
        private Vector2 surHiz;
        private float sonHareket = -10f;

        private bool AnaHedef(out RaycastHit h)
        {
            h = default(RaycastHit);
            Vector3 m = KafaMerkezi();
            // With no point yet, the start is seeded on the upper side of the head that faces the
            // camera horizontally.
            if (!noktaVar)
            {
                Vector3 gorus = Vector3.ProjectOnPlane(kam.transform.forward, Vector3.up).normalized;
                if (!Yuzey(Vector3.up * 0.8f + gorus * 0.6f, out h)) return false;
                nokta = h.point; normal = h.normal; noktaVar = true;
            }
            float dt = Mathf.Max(1e-4f, Time.unscaledDeltaTime);
            // Pixel deltas are turned into pixels per second and capped at 1.6 screen heights per
            // second. They are then smoothed at rate 9, and the speed snaps to zero below 2 px/s
            // once input stops, so the device does not creep.
            Vector2 giris = Vector2.ClampMagnitude(GirisAl() / dt, Screen.height * 1.6f);
            surHiz = Vector2.Lerp(surHiz, giris, 1f - Mathf.Exp(-9f * dt));
            if (surHiz.sqrMagnitude < 4f && giris == Vector2.zero) surHiz = Vector2.zero;
            Vector2 n = surHiz * dt;
            if (n.sqrMagnitude > 1e-4f)
            {
                Transform t = kam.transform;
                // Screen movement maps to world movement: one screen height of drag moves HIZ =
                // 0.24 units at Olcek 1, growing with the square root of Olcek. Heights below 200
                // px are treated as 200.
                Vector3 e = (t.right * n.x + t.up * n.y)
                    * (HIZ / Mathf.Max(200f, Screen.height)) * Mathf.Sqrt(Olcek);
                // The step is flattened onto the tangent plane. harYon is the smoothed heading
                // that Yerlestir uses to point the device along the stroke.
                e = Vector3.ProjectOnPlane(e, normal);
                if (e.sqrMagnitude > 1e-10f) harYon = Vector3.Slerp(
                    harYon == Vector3.zero ? e.normalized : harYon, e.normalized, 1f - Mathf.Exp(-7f * dt));
                RaycastHit y;
                // Casting again from the centre through the moved point snaps it back onto the
                // surface. If the cast misses, the point stays where it was.
                if (Yuzey(nokta + e - m, out y)) { nokta = y.point; normal = y.normal; sonHareket = Time.time; }
            }
            // The final cast at the current point fills h. A miss returns false, and Update then
            // sends the device back to rest.
            return Yuzey(nokta - m, out h);
        }


        private bool KafayaIsin(Ray r, out RaycastHit h)
        {
            return Physics.Raycast(r, out h, 5f, 1 << KAFA_KATMANI, QueryTriggerInteraction.Ignore);
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            var h = default(RaycastHit); bool v = false;
            if (yardimci) v = YardimciHedef(out h);
            else v = AnaHedef(out h);

            // Hedef yoksa cihaz bekleme yerine döner.
            if (v)
            {
                Yerlestir(h.point, h.normal, out hedefP, out hedefR);
            }
            else { hedefP = bekleP; hedefR = bekleR; }

            // Easing is fast (rate 16) toward a surface target and slower (rate 6) on the way back
            // to rest.
            float k = 1f - Mathf.Exp(-(v ? 16f : 6f) * dt);
            transform.position = Vector3.Lerp(transform.position, hedefP, k);
            transform.rotation = Quaternion.Slerp(transform.rotation, hedefR, k);
            transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * O, 1f - Mathf.Exp(-8f * dt));

            // Pushing out along one direction can drive another sample point into the head, so up
            // to three passes run.
            for (int i = 0; i < 3 && KafadanCikar(); i++) { }

            Vector3 dunya = transform.TransformPoint(UC);
            // The device cuts only when its tip is within 0.03 units of the point 0.016 * O above
            // the contact. The main device also needs movement within the last 0.25 s, while a
            // helper does not.
            Kesiyor = v && (dunya - (h.point + h.normal * 0.016f * O)).sqrMagnitude < 0.0009f
                && (yardimci || Time.time - sonHareket < 0.25f);

            float cap = TABAN_YARICAP * Olcek;
            if (Kesiyor && SacMaske.Ornek && SacMaske.Ornek.Hazir)
            {
                Vector3 tas = h.point;
                if (sonVar)
                {
                    // The path since the last cut is filled in steps of 0.35 * cap, clamped to 1
                    // to 24 steps. With cap 0.019, a 0.02 move gives ceil(3.008) = 4 steps, and q
                    // starts at 1 so the previous point is not cut again.
                    int n = Mathf.Clamp(Mathf.CeilToInt(Vector3.Distance(sonKesim, tas) / (cap * 0.35f)), 1, 24);
                    for (int q = 1; q <= n; q++)
                        SacMaske.Ornek.Kes(Vector3.Lerp(sonKesim, tas, q / (float)n), cap, 0f, 0.3f);
                }
                else SacMaske.Ornek.Kes(tas, cap, 0f, 0.3f);
                sonKesim = tas; sonVar = true;
                Temas = h.point;
                // Kırpıntı yalnızca saç kalan yerde çıkar.
                float boy = h.collider && h.collider.name == "Sac_Deri" ? SacMaske.Ornek.Boy(h.textureCoord) : 0f;
                var em = kirpinti.emission;
                em.rateOverTime = boy > 0.15f ? 260f * Olcek : 0f;
            }
            else
            {
                // Clearing sonVar stops the next cut from drawing a stroke across the gap.
                sonVar = false;
                var em = kirpinti.emission; em.rateOverTime = 0f;
            }

            titreme += dt * 90f;
            // Only the plate shakes sideways, by 0.0012 units around its stored rest position.
            if (kesici) kesici.localPosition = kesiciYer + new Vector3(Mathf.Sin(titreme * 7.3f) * 0.0012f, 0f, 0f);

            // Target volumes are 0.22 when cutting, 0.12 on the head and 0.06 at rest, with
            // helpers at 70 percent. The volume moves toward its target at 2.5 per second.
            float hedefSes = Kesiyor ? 0.22f : (v ? 0.12f : 0.06f);
            ses = Mathf.MoveTowards(ses, hedefSes * (yardimci ? 0.7f : 1f), dt * 2.5f);
            vizilti.volume = ses;
            // Pitch drops 4 percent while cutting and falls with size. For example, Olcek 4 halves
            // it, and scales below 0.5 count as 0.5.
            vizilti.pitch = (yardimci ? 1.12f : 1f) * (Kesiyor ? 0.96f : 1f) / Mathf.Sqrt(Mathf.Max(0.5f, Olcek));
            // The jitter is added after Kesiyor is decided, so it does not change this frame's cut
            // test.
            if (v) transform.position += Random.insideUnitSphere * 0.0005f;
        }

        /// <summary>Makineyi ucu noktaya değecek şekilde yerleştirir.</summary>
        private void Yerlestir(Vector3 p, Vector3 n, out Vector3 konum, out Quaternion yon)
        {
            Vector3 cam = (Vector3.up * 0.8f + kam.transform.right * 0.45f).normalized;
            // The stroke direction sets the heading. Helpers, or a main device that has not moved
            // yet, use a direction derived from the camera. If the projection is shorter than 0.2,
            // camera-down projected onto the surface is used instead.
            Vector3 d = !yardimci && harYon != Vector3.zero
                ? Vector3.ProjectOnPlane(harYon, n)
                : Vector3.ProjectOnPlane(-cam, n);
            if (d.sqrMagnitude < 0.04f) d = Vector3.ProjectOnPlane(-kam.transform.up, n);
            d.Normalize();
            const float TILT = 0.2443461f;
            // The nose is tilted 0.244 rad, about 14 degrees, into the surface. ileri is the
            // normal with the nose part removed, so LookRotation puts the local up axis along the
            // nose and the forward axis into the head.
            Vector3 burun = (d * Mathf.Cos(TILT) - n * Mathf.Sin(TILT)).normalized;
            Vector3 ileri = (n - burun * Vector3.Dot(n, burun)).normalized;
            yon = Quaternion.LookRotation(-ileri, burun);
            // The scaled tip offset is rotated and subtracted, so the tip ends up exactly 0.016 *
            // O above the contact along the normal.
            konum = p + n * (0.016f * O) - yon * (UC * O);
        }

        private bool KafadanCikar()
        {
            Vector3 kaf = KafaMerkezi();
            // A zero centre means no SacMaske exists, and nothing is pushed.
            if (kaf == Vector3.zero) return false;

            float maxIt = 0f; Vector3 sik = Vector3.zero;
            for (int i = 0; i < DENETIM.Length; i++)
            {
                Vector3 fark = transform.TransformPoint(DENETIM[i]) - kaf;
                float dist = fark.magnitude;
                if (dist < 1e-4f) continue;
                fark /= dist;
                RaycastHit q;
                if (Physics.Raycast(kaf + fark * 0.4f, -fark, out q, 0.4f, 1 << KAFA_KATMANI, QueryTriggerInteraction.Ignore))
                {
                    // Each sample point is compared with the surface distance along its own ray
                    // plus a 0.004 margin. Only the deepest penetration moves the device, outward
                    // along that ray.
                    float sinir = Vector3.Distance(kaf, q.point) + 0.004f;
                    float it = dist < sinir ? sinir - dist : 0f;
                    if (it > maxIt) { maxIt = it; sik = fark; }
                }
            }
            if (maxIt > 0f) transform.position += sik * maxIt;
            return maxIt > 0f;
        }

        private void BeklemeYeri(out Vector3 p, out Quaternion r)
        {
            Vector3 kaf = KafaMerkezi();
            Transform t = kam.transform;
            Vector3 d = (t.position - kaf).normalized;
            float s = yardimci ? -1f : 1f;
            // The rest spot is 0.15 to the camera's right (left for a helper), 0.17 up and 0.04
            // toward the camera. Its up axis points at a spot 0.08 above the head centre.
            p = kaf + t.right * (0.15f * s) + Vector3.up * 0.17f + d * 0.04f;
            Vector3 ns = ((kaf + Vector3.up * 0.08f) - p).normalized;
            Vector3 bak = Vector3.ProjectOnPlane(d + t.right * 0.3f * s, ns).normalized;
            r = Quaternion.LookRotation(-bak, ns);
        }

        private float yrdSayac;
        private Vector3 yrdHedef;

        private bool YardimciHedef(out RaycastHit h)
        {
            h = default;
            SacMaske sm = SacMaske.Ornek; if (!sm || !sm.Hazir) return false;
            yrdSayac -= Time.deltaTime;
            // A new target is picked every 0.9 s, or as soon as the contact comes within 0.008
            // units of it. If SacliNokta finds nothing, the old target is kept.
            if (yrdSayac <= 0f || (Temas - yrdHedef).sqrMagnitude < 6.4e-5f)
            {
                yrdSayac = 0.9f;
                Vector3 ref0 = Temas == Vector3.zero ? transform.position : Temas;
                Vector3 y;
                if (sm.SacliNokta(ref0, 0.04f, out y, out _)) yrdHedef = y;
            }
            // The contact slides toward the target at 0.12 units per second and is recast onto the
            // head. This cast does not set QueryTriggerInteraction, so it uses the physics
            // default.
            Vector3 hedef = Temas == Vector3.zero ? yrdHedef
                : Vector3.MoveTowards(Temas, yrdHedef, Time.deltaTime * 0.12f);
            Vector3 y2 = (hedef - KafaMerkezi()).normalized;
            if (!Physics.Raycast(hedef + y2 * 0.3f, -y2, out h, 0.6f, 1 << KAFA_KATMANI)) return false;
            Temas = h.point;
            return true;
        }

        /// <summary>
        /// Returns Vector3.zero when there is no SacMaske, and KafadanCikar treats that as having
        /// no head.
        /// </summary>
        public static Vector3 KafaMerkezi()
        {
            return SacMaske.Ornek ? SacMaske.Ornek.KafaMerkez : Vector3.zero;
        }
    }
}
