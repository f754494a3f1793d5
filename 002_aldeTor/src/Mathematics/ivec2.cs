using System;

namespace aldeTor.Mathematics
{
   /// <summary>
   /// Integer 2-component vector. The x/y properties alias the two slots of vals, so vals[0] can
   /// be handed on as an out or ref argument in place of x.
   /// </summary>
   public class iVec2
   {
      // big hunk o ints
      public int[] vals;
      public int x { get { return vals[0]; } set { vals[0] = value; } }
      public int y { get { return vals[1]; } set { vals[1] = value; } }

      // constructor
      public iVec2()
      {
         this.vals = new int[2];
      }

      // constructor
      public iVec2(int x, int y)
      {
         this.vals = new int[2];
         this.vals[0] = x;
         this.vals[1] = y;
      }

      // returns a copy of this object
      public iVec2 Clone()
      {
         iVec2 r = new iVec2();
         r.Set(this);
         return r;
      }

      // returns a clone of this object and adds the specified x and y offsets to it
      public iVec2 Clone(int x_off, int y_off)
      {
         return new iVec2(this.x + x_off, this.y + y_off);
      }

      // copies vector
      public void Set(iVec2 src) { this.vals[0] = src.vals[0]; this.vals[1] = src.vals[1]; }

      // helpful for copying from non ivector type things
      public void Set(int x, int y) { this.vals[0] = x; this.vals[1] = y; }
   }
}
