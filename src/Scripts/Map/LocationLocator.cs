/*
 * Keeps a pool of LocatorSwfBot arrows in step with the current LocationMapController's anomaly
 * list. Each frame Update resyncs the pool, shows or hides the panel when it turns empty or
 * non-empty, sorts arrows by Dist, fades arrows overlapping nearer ones, rotates the frame and
 * advances the panel's scale animation.
 */
using System.Collections.Generic;
using UnityEngine;

 public class LocationLocator : MonoBehaviour
 {
   public UISprite Frame;
   public Transform Area;
   public UIPanel Panel;
   public GameObject ArrowPrefab;

   public AnimationCurve ShowCurve;

   private List<LocatorSwfBot> _anomalyList = new List<LocatorSwfBot>();

   private void OnEnable()
   {
     this.UpdateAnomalyList(true);
   }

   private LocatorSwfBot AddAnomaly(SwfBot anomaly, int index)
   {
     // Reuses the arrow at index or instantiates ArrowPrefab under Area and appends it; Init runs
     // only when the slot holds a different bot.
     LocatorSwfBot owner = (index >= 0 && index < _anomalyList.Count) ? _anomalyList[index] : null;
     if (owner == null)
     {
       owner = Utils.MakeGameObj(ArrowPrefab, Area).GetComponent<LocatorSwfBot>();
       _anomalyList.Add(owner);
     }

     if (owner.Bot != anomaly)
     {
       owner.Init(this, anomaly);
     }

     return owner;
   }

   private void UpdateAnomalyList(bool instant)
   {
     if (Location == null)
       return;

     // The pool is resynced only when counts differ; entries past the last filled one are
     // destroyed and removed.
     if (_anomalyList.Count != Location.AnomalyList.Count)
     {
       int last = 0;
       for (int i = 0; i < Location.AnomalyList.Count; i++)
       {
         if (AddAnomaly(Location.AnomalyList[i], last))
           ++last;
       }

       if (last < _anomalyList.Count)
       {
         for (int i = last, e = _anomalyList.Count; i < e; ++i)
           Object.Destroy(_anomalyList[i].gameObject);
         _anomalyList.RemoveRange(last, _anomalyList.Count - last);
       }
     }

     bool shouldShow = _anomalyList.Count > 0;
     // Panel.enabled is the visible state. A non-instant hide keeps the panel enabled, so Hide is
     // called each frame until it ends, and its own check stops a restart.
     if (shouldShow != Panel.enabled)
     {
       if (shouldShow)
         Show(instant);
       else
         Hide(instant);
     }

     if (!shouldShow)
       return;
     // Ascending by Dist, so index 0 is nearest and never fades.
     _anomalyList.Sort((a, b) =>
     {
       float da = a.Dist;
       float db = b.Dist;

       if (da > db)
         return 1;

       if (da < db)
         return -1;

       return 0;
     });

     for (int index = 0; index < _anomalyList.Count; ++index)
     {
       LocatorSwfBot anomaly = _anomalyList[index];

       anomaly.Alpha = 1f;
       for (int preIndex = 0; preIndex < index; ++preIndex)
       {
         var prevAnomaly = _anomalyList[preIndex];
         Vector2 a = anomaly.GetAreaPos();
         Vector2 b = _anomalyList[preIndex].GetAreaPos();
         float d = Vector2.Distance(a, b);
         float r = prevAnomaly.Radius + anomaly.Radius;
         // Radii 10 and 10 give r = 20, so arrows 10 apart give k = 0.5; r or more apart give 1,
         // and a zero radius sum leaves alpha unchanged.
         float k = Mathf.Clamp((r > 0f) ? (d / r) : 1f, 0f, 1f);

         anomaly.Alpha *= k;
       }
     } // for
   }

   private void ShowAnimate(float alpha)
   {
     Panel.transform.localScale = Vector3.one * alpha;
   }

   private float _showAnim = -1f;
   private float _hideAnim = -1f;

   private void Update()
   {
     UpdateAnomalyList(false);
     // AngleAxis takes degrees, so the frame turns about 12.6 degrees per second.
     Frame.transform.localRotation = Quaternion.AngleAxis(Time.time*Mathf.PI*2f*2f, new Vector3(0f, 0f, 1f));
     if (_showAnim >= 0f)
     {
       // Advances four units per second, so each animation lasts 0.25 s.
       _showAnim = Mathf.Min(_showAnim + Time.deltaTime*4f, 1f);
       ShowAnimate(ShowCurve.Evaluate(_showAnim));

       if (_showAnim == 1f)
         _showAnim = -1f;
     }

     if (_hideAnim >= 0f)
     {
       _hideAnim = Mathf.Min(_hideAnim + Time.deltaTime*4f, 1f);
       ShowAnimate(ShowCurve.Evaluate(1f - _hideAnim));

       if (_hideAnim == 1f)
       {
         _hideAnim = -1f;
         Panel.enabled = false;
       }
     }
   }

   public void Show(bool instant)
   {
     Panel.enabled = true;

     if (instant)
     {
       _showAnim = -1f;
       ShowAnimate(1f);
     }
     else
     {
       // A show already running is not restarted.
       if (_showAnim == -1f)
         _showAnim = 0f;
     }

     _hideAnim = -1f;
   }

   public void Hide(bool instant)
   {
     if (instant)
     {
       _hideAnim = -1f;
       Panel.enabled = false;
     }
     else
     {
       if (_hideAnim == -1f)
         _hideAnim = 0f;
     }

     _showAnim = -1f;
   }

   public LocationMapController Location
   {
     get { return LocationMapController.I; }
   }
 }
