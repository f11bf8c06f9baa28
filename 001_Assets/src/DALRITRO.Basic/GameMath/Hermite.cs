using UnityEngine;
using System.Collections.Generic;

namespace DALRITRO.Basic.GameMath
{
  /// <summary>
  /// Keeps an ordered list of control items and a list of Pair segments, one per consecutive item
  /// pair plus one from the last item back to the first when closed. Curve positions are addressed
  /// by a global U from 0 to section: the integer part picks the segment and the fraction is its
  /// local parameter. The factory methods do not build segments, so Build must run before GetValue,
  /// GetPath or any length query.
  /// </summary>
  public class Hermite
  {
    public class Item
    {
      public Vector3 point;

      public Vector3 tangent;

      /// for interpolation
      public float weight;

      /// create
      private Item() { }

      /// create
      public static Item Create(float px, float py, float pz, float tx, float ty, float tz, float w)
      {
        return Create(new Vector3(px, py, pz), new Vector3(tx, ty, tz), w);
      }

      /// create
      public static Item Create(Vector3 p, Vector3 t, float w)
      {
        Item item = new Item();
        item.point = p;
        // Because the tangent is normalized here, its length is carried only by weight. Unity
        // normalizes a vector that is too short to the zero vector.
        item.tangent = t.normalized;
        item.weight = w;
        return item;
      }
    }

    /// <summary>
    /// Stores one cubic segment from 'from' to 'to', with end tangents scaled by each item's
    /// weight.
    /// </summary>
    public class Pair
    {
      public Vector3 P;
      public Vector3 T1;
      public Vector3 T2;

      /// curve = A*U^3 + B*U^2 + C*U + D
      public Vector3 A;
      public Vector3 B;
      public Vector3 C;
      public Vector3 D;

      private Pair() { }

      public Pair(Item from, Item to)
      {
        // P is the chord between the two end points. The coefficients below make the cubic start
        // at from.point with derivative T1 and end at to.point with derivative T2.
        this.P = to.point - from.point;
        this.T1 = from.tangent * from.weight;
        this.T2 = to.tangent * to.weight;

        // Check at U=1: A+B+C+D = P + from.point = to.point, and 3A+2B+C = T2. At U=0 the value is
        // D and the derivative is C = T1.
        this.A = -2 * P + T1 + T2;
        this.B = 3 * P - 2 * T1 - T2;
        this.C = T1;
        this.D = from.point;
      }

      /// interpolation
      public Item GetValue(float U)
      {
        float U2 = U * U;
        float U3 = U2 * U;

        Vector3 p = this.A * U3 + this.B * U2 + this.C * U + this.D;
        // t is the derivative dp/dU. Item.Create normalizes it, and its magnitude is kept as
        // weight, so the returned weight is the speed that the arc-length integrals use.
        Vector3 t = 3 * this.A * U2 + 2 * this.B * U + this.C;

        return Item.Create(p, t, t.magnitude);
      }
    }

    /// <summary>
    /// The signature of the integrand passed to RomBerg and ArctoU. The args array is handed
    /// unchanged to every call.
    /// </summary>
    public delegate float integral(float u, params object[] args);

    /// <summary>
    /// This flag is written only by Build. AddItem reuses it when it rebuilds, and Smooth reads it
    /// to choose the closed or open system.
    /// </summary>
    private bool m_isClose;

    private List<Item> m_itemList = new List<Item>();
    private List<Pair> m_pairList = new List<Pair>();

    private Hermite() { }

    public bool isClose { get { return this.m_isClose; } }
    public List<Item> itemList {  get { return this.m_itemList; } }
    public int section { get { return this.m_pairList.Count; } }

    /// Romberg
    public static float RomBerg(float a, float b, float precision, integral function, params object[] args)
    {
      // RomBerg integrates by Romberg extrapolation. r1 holds trapezoid estimates with halving
      // steps, and r2, r3 and r4 hold successive Richardson extrapolations of them.
      float h = b - a;

      float[] r1 = new float[100];
      float[] r2 = new float[100];
      float[] r3 = new float[100];
      float[] r4 = new float[100];
      float result = 0;

      // The first estimate is a single trapezoid over [a, b].
      r1[0] = 0.5f * h * (function(a, args) + function(b, args));

      for (int k = 1; ; k++)
      {
        // At step k there are n = 2^(k-1) new midpoints. For example, k=2 gives h=(b-a)/2 and
        // samples a+(b-a)/4 and a+3(b-a)/4.
        long n = 1 << (k - 1);
        h = (b - a) / n;

        r1[k] = 0;
        for (long p = 0; p < n; p++)
        {
          float x = a + h * (p + 0.5f);
          r1[k] = r1[k] + function(x, args);
        }
        // The refined trapezoid is the average of the previous estimate and h times the sum of the
        // midpoint values.
        r1[k] = (r1[k] * h + r1[k - 1]) * 0.5f;
        r2[k - 1] = (4 * r1[k] - r1[k - 1]) / 3.0f;
        // If two successive trapezoid estimates already agree within precision, the result is the
        // plain trapezoid value. Otherwise the extrapolated columns are compared.
        if (Mathf.Abs(r1[k] - r1[k - 1]) <= precision)
        {
          result = r1[k];
          break;
        }
        else
        {
          if (k >= 2)
            r3[k - 2] = (16 * r2[k - 1] - r2[k - 2]) / 15.0f;
          if (k >= 3)
            r4[k - 3] = (64 * r3[k - 2] - r3[k - 3]) / 63.0f;
          // r4 needs at least two entries before consecutive values can be compared. At k==3 the
          // only r4 value is checked against the newest r3 instead.
          if (k == 3 && Mathf.Abs(r4[0] - r3[1]) <= precision)
          {
            result = r4[0];
            break;
          }
          else if (k > 3 && Mathf.Abs(r4[k - 3] - r4[k - 4]) <= precision)
          {
            result = r4[k - 3];
            break;
          }
        }
      }
      return result;
    }

    /// precision > 0
    public static float ArctoU(float a, float b, float fArcLength, integral fuction, float precision, float arcPrecision, params object[] args)
    {
      // Stops bisecting once the interval is narrower than 1e-6 and returns its upper end.
      if (Mathf.Abs(a - b) < 0.000001f)
      {
        return b;
      }

      // Bisection on the parameter. For example, with a target length of 3 on [0,1], if [0,0.5]
      // measures 2, the search recurses on [0.5,1] with the remaining 1.
      float new_b = (a + b) * 0.5f;
      float tmp_s = Hermite.RomBerg(a, new_b, precision, fuction, args);
      if (Mathf.Abs(fArcLength - tmp_s) < arcPrecision)
      {
        return new_b;
      }
      else if (fArcLength > tmp_s)
      {
        return Hermite.ArctoU(new_b, b, fArcLength - tmp_s, fuction, precision, arcPrecision, args);
      }
      else
      {
        return Hermite.ArctoU(a, new_b, fArcLength, fuction, precision, arcPrecision, args);
      }
    }

    /// integarl callback
    private static float IntegralByCurve(float U, params object[] args)
    {
      // args[0] must be the Pair being measured. The integrand is that segment's speed at U.
      Pair p = args[0] as Pair;
      return p.GetValue(U).weight;
    }

    /// create by control vertices
    public static Hermite Create(params Item[] args)
    {
      Hermite hermite = new Hermite();
      // The items are added without building segments. They are stored by reference, so Smooth
      // later changes the weights of the caller's own Item objects.
      hermite.m_itemList.AddRange(args);
      return hermite;
    }

    /// create by control vertices
    public static Hermite Create(params float[] args)
    {
      Hermite hermite = new Hermite();

      // Every 7 floats form one item: position, tangent, then weight. Leftover floats are ignored,
      // so 15 values give 2 items.
      int n = args.Length / 7;
      for (int i = 0; i < n; ++i)
      {
        Item v0 = Item.Create(args[i * 7], args[i * 7 + 1], args[i * 7 + 2], args[i * 7 + 3], args[i * 7 + 4], args[i * 7 + 5], args[i * 7 + 6]);
        hermite.m_itemList.Add(v0);
      }

      return hermite;
    }

    /// add control vertices
    public void AddItem(Vector3 p, Vector3 t, float w)
    {
      Item item = Item.Create(p, t, w);
      this.m_itemList.Add(item);
      // Rebuilds all segments using the closed state from the last Build.
      this.Build(this.m_isClose);
    }

    /// add one
    public void AddItem(Item item)
    {
      this.m_itemList.Add(item);
      this.Build(this.m_isClose);
    }

    /// clear vertices
    public void Clear()
    {
      // m_isClose is kept, so the next AddItem rebuilds with the same closed state.
      this.m_itemList.Clear();
      this.m_pairList.Clear();
    }

    /// build curve
    public bool Build(bool colse)
    {
      this.m_isClose = colse;

      int n = this.m_itemList.Count;
      // With fewer than 2 items this returns before the pair list is cleared, so any earlier
      // segments remain.
      if (n < 2)
      {
        return false;
      }

      /// construct
      Item v0 = null;
      this.m_pairList.Clear();
      foreach (Item v1 in this.m_itemList)
      {
        if (v0 != null)
        {
          this.m_pairList.Add(new Pair(v0, v1));
        }
        v0 = v1;
      }
      // The closing segment brings the count to n pairs, against n-1 when the curve is open.
      if (this.m_isClose)
      {
        this.m_pairList.Add(new Pair(this.m_itemList[n - 1], this.m_itemList[0]));
      }

      return true;
    }

    /// auto smooth
    public bool Smooth()
    {
      // Smooth solves for every item's weight from its normalized tangent and the neighbouring
      // points. It changes only Item.weight and does not rebuild Pairs, so call Build(closed)
      // first to choose the system, then Smooth, then Build again so the new weights reach T1 and
      // T2.
      int n = this.m_itemList.Count;

      /// closed
      if (this.m_isClose)
      {
        if (n < 3)
        {
          return false;
        }

        int i, j;
        // The closed case is a cyclic tridiagonal system. L holds the pivots and Y the
        // sub-diagonal multipliers. H holds the eliminated entries of the last row and U the extra
        // entries of the last column.
        float[] H = new float[n - 1];
        float[] U = new float[n - 1];
        float[] Y = new float[n - 2];
        float[] L = new float[n];
        float[] h = new float[n];

        //解L
        L[0] = 4;
        Y[0] = Vector3.Dot(this.m_itemList[0].tangent, this.m_itemList[1].tangent) / L[0];
        H[0] = Vector3.Dot(this.m_itemList[n - 1].tangent, this.m_itemList[1].tangent);
        U[0] = H[0] / L[0];
        for (i = 1; i < n - 2; i++)
        {
          L[i] = 4 - Vector3.Dot(this.m_itemList[i - 1].tangent, this.m_itemList[i].tangent) * Y[i - 1];
          Y[i] = Vector3.Dot(this.m_itemList[i + 1].tangent, this.m_itemList[i].tangent) / L[i];
          H[i] = -1 * H[i - 1] * Y[i - 1];
          U[i] = -1 * U[i - 1] * Vector3.Dot(this.m_itemList[i - 1].tangent, this.m_itemList[i].tangent) / L[i];
        }
        L[i] = 4 - H[i - 1] * Y[i - 1];
        H[i] = Vector3.Dot(this.m_itemList[i + 1].tangent, this.m_itemList[i].tangent) - H[i - 1] * Y[i - 1];
        U[i] = (Vector3.Dot(this.m_itemList[i + 1].tangent, this.m_itemList[i].tangent) - Vector3.Dot(this.m_itemList[i - 1].tangent, this.m_itemList[i].tangent) * U[i - 1]) / L[i];
        L[i + 1] = 4;
        // The last pivot is reduced by every fill product H[j]*U[j] before it is used.
        for (j = 0; j < n - 1; j++)
        {
          L[i + 1] -= H[j] * U[j];
        }

        //解h
        h[0] = 3 * Vector3.Dot(this.m_itemList[0].tangent, this.m_itemList[1].point - this.m_itemList[n - 1].point) / L[0];
        for (i = 1; i < n - 1; i++)
        {
          h[i] = (3 * Vector3.Dot(this.m_itemList[i].tangent, this.m_itemList[i + 1].point - this.m_itemList[i - 1].point) - Vector3.Dot(this.m_itemList[i - 1].tangent, this.m_itemList[i].tangent) * h[i - 1]) / L[i];
        }
        h[i] = 3 * Vector3.Dot(this.m_itemList[i].tangent, this.m_itemList[0].point - this.m_itemList[i - 1].point);
        for (j = 0; j < n - 1; j++)
        {
          h[i] -= H[j] * h[j];
        }
        h[i] = h[i] / L[i];

        // Back-substitution runs from the last weight down. Each earlier weight subtracts its
        // right neighbour's term and the term of the last weight.
        this.m_itemList[n - 1].weight = h[n - 1];
        this.m_itemList[n - 2].weight = h[n - 2] - U[n - 2] * this.m_itemList[n - 1].weight;
        for (i = n - 3; i >= 0; i--)
        {
          this.m_itemList[i].weight = h[i] - Y[i] * this.m_itemList[i + 1].weight - U[i] * this.m_itemList[n - 1].weight;
        }
      }

      /// non-closed
      else
      {
        if (n < 2)
        {
          return false;
        }

        int i;
        float[] L = new float[n];
        float[] U = new float[n];
        float[] Y = new float[n];

        // The open system has diagonal 4, or 2 at both ends, and off-diagonals equal to the dot
        // product of neighbouring tangents. Example: points (0,0,0) and (1,0,0) with both tangents
        // along x give Y0=1.5, L1=1.5, Y1=1, and so both weights are 1.
        L[0] = 2;
        U[0] = Vector3.Dot(this.m_itemList[0].tangent, this.m_itemList[1].tangent) / L[0];
        Y[0] = 3 * Vector3.Dot(this.m_itemList[0].tangent, this.m_itemList[1].point - this.m_itemList[0].point) / L[0];
        for (i = 1; i < n - 1; ++i)
        {
          U[i] = Vector3.Dot(this.m_itemList[i - 1].tangent, this.m_itemList[i].tangent) / L[i - 1];
          L[i] = 4 - Vector3.Dot(this.m_itemList[i - 1].tangent, this.m_itemList[i].tangent) * U[i];
          Y[i] = (3 * Vector3.Dot(this.m_itemList[i].tangent, this.m_itemList[i + 1].point - this.m_itemList[i - 1].point) - Vector3.Dot(this.m_itemList[i - 1].tangent, this.m_itemList[i].tangent) * Y[i - 1]) / L[i];
        }
        U[i] = Vector3.Dot(this.m_itemList[i - 1].tangent, this.m_itemList[i].tangent) / L[i - 1];
        L[i] = 2 - Vector3.Dot(this.m_itemList[i - 1].tangent, this.m_itemList[i].tangent) * U[i];
        Y[i] = (3 * Vector3.Dot(this.m_itemList[i].tangent, this.m_itemList[i].point - this.m_itemList[i - 1].point) - Vector3.Dot(this.m_itemList[i - 1].tangent, this.m_itemList[i].tangent) * Y[i - 1]) / L[i];

        this.m_itemList[n - 1].weight = Y[n - 1];
        for (i = n - 2; i >= 0; i--)
        {
          // U[i+1] is the off-diagonal divided by the pivot L[i], so this is the standard Thomas
          // back-substitution.
          this.m_itemList[i].weight = Y[i] - U[i + 1] * this.m_itemList[i + 1].weight;
        }
      }

      return true;
    }

    /// @param[in] U: 0 - pair_n
    /// @return Vector3(x,y,z): point, normalized(x,y,z): tangent
    public Item GetValue(float U)
    {
      int n = this.section;
      // For example, with section 3, U=2.25 reads segment 2 at local 0.25, and U=3 reads segment 2
      // at local 1. Any U above section returns null.
      int seg = (int)(U);
      if (n == 0 || seg > n)
        return null;

      if (seg == n)
      {
        -- seg;
        U = 1;
      }
      else
      {
        U -= seg;
      }

      Pair p = this.m_pairList[seg];
      return p.GetValue(U);
    }

    /// get points
    public List<Vector3> ToPath(int details)
    {
      List<Item> vList = this.GetPath(details);

      List<Vector3> pList = new List<Vector3>();
      foreach (Item v in vList)
      {
        pList.Add(v.point);
      }

      return pList;
    }

    /// get path
    /// @param[in] details: the number of vertices in any two control points
    /// @return List<Hermite.Item>: connected vertices
    public List<Hermite.Item> GetPath(int details)
    {
      List<Item> list = new List<Item>();

      /// each segment of curve occupy 1.0f
      float detail = 1.0f / details;

      // Each segment is sampled at i/details for i from 0 to details-1. Shared joints therefore
      // appear once, and a path has section*details+1 items in total.
      int num = this.section;
      for (int seg = 0; seg < num; ++seg)
      {
        Pair p = this.m_pairList[seg];
        for (int i = 0; i < details; ++i)
        {
          list.Add(p.GetValue(i * detail));
        }
      }

      /// final end point
      if (num > 0)
      {
        // The final sample at local 1 closes the path. With details 0 only this point is returned,
        // because the step becomes infinite and the inner loop never runs.
        list.Add(this.m_pairList[num - 1].GetValue(1));
      }

      return list;
    }

    /// get the length
    /// @param[in] fromU: 0 - pair_n
    /// @param[in] toU: 0 - pair_n
    public float GetLegth(float fromU, float toU)
    {
      int n = this.section;
      // toU is clamped to at least fromU. For example, 0.5 to 2.25 integrates segment 0 over
      // [0.5,1], segment 1 over [0,1] and segment 2 over [0,0.25].
      fromU = Mathf.Clamp(fromU, 0, n);
      toU = Mathf.Clamp(toU, fromU, n);

      float length = 0;
      int id0 = Mathf.FloorToInt(fromU);
      int id1 = Mathf.CeilToInt(toU);
      for (int id = id0; id < id1; ++id)
      {
        float f0 = (id == id0) ? (fromU - id) : 0;
        float f1 = (id == id1 - 1) ? (toU - id) : 1;
        length += Hermite.RomBerg(f0, f1, 0.0001f, Hermite.IntegralByCurve, this.m_pairList[id]);
      }
      return length;
    }

    /// get target u
    /// @param[in] fromU: 0 - pair_n
    /// @param[in] offset: signed arc length along the curve
    public float GetTargetU(float fromU, float offset, float precision = 0.00001f, float arcPrecision = 0.00001f)
    {
      float result;
      float s;

      int n = this.section;
      int id0 = Mathf.FloorToInt(fromU);
      int id = id0;

      /// +
      if (offset > 0)
      {
        // A positive offset walks forward, subtracting the length still left in each segment. When
        // the remainder drops to zero or below, offset holds the distance still needed inside
        // segment id. With remaining lengths 1 and 3 and an offset of 2.5, the search lands in
        // segment id0+1 at arc 1.5.
        s = offset;
        for (; id < n; ++id)
        {
          float offset1 = s;

          float from = (id == id0) ? (fromU - id) : 0;
          float to = 1;

          s = offset1 - Hermite.RomBerg(from, to, precision, Hermite.IntegralByCurve, this.m_pairList[id]);
          if (s <= 0) break;
          offset = s;
        }
        // Running past the last segment clamps the result to section.
        if (id == n)
        {
          result = n;
        }
        else
        {
          float from = (id == id0) ? (fromU - id) : 0;
          float to = 1;
          result = Hermite.ArctoU(from, to, offset, Hermite.IntegralByCurve, precision, arcPrecision, this.m_pairList[id]) + id;
        }
      }
      /// -
      else
      {
        // A zero or negative offset walks backward. Each segment's part up to the start point is
        // added until the sum reaches zero or more. A start exactly at section begins from the
        // whole last segment.
        s = offset;
        if (id == n) --id;
        for (; id >= 0; --id)
        {
          float offset1 = s;

          float from = 0;
          float to = (id == id0) ? (fromU - id) : 1;

          s = offset1 + Hermite.RomBerg(from, to, precision, Hermite.IntegralByCurve, this.m_pairList[id]);
          if (s >= 0) break;
          offset = s;
        }
        if (id < 0)
        {
          result = 0;
        }
        else
        {
          float from = 0;
          float to = 1;
          // Here s is the arc from the start of segment id to the target, because the backward
          // distance has been subtracted from that part's length. Stepping back past segment 0
          // gives 0.
          result = Hermite.ArctoU(from, to, s, Hermite.IntegralByCurve, precision, arcPrecision, this.m_pairList[id]) + id;
        }
      }

      return result;
    }
  }
}
