using System;


namespace Clash
{
   /// <summary>
   /// A rectangular grid of values, indexed by row and column.
   /// </summary>
   public class Matrix<T>
   {
      // member data
      private T[,] _data;

      // constructors

      public Matrix(int rows, int cols)
      {
         _data=new T[rows,cols];
      }

      // public methods

      // Re-sizes the grid; every cell is cleared.
      public void Size(int rows, int cols)
      {
         _data=new T[rows,cols];
      }

      public int RowDim
      {
         get { return _data.GetLength(0); }
      }

      public int ColDim
      {
         get { return _data.GetLength(1); }
      }

      public T this[int row, int col]
      {
         get { return _data[row,col]; }

         set { _data[row,col]=value; }
      }
   }
}
