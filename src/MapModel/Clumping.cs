/*
 * Fills itself with random points inside a rectangle, grouped into clusters stretched along one
 * direction. The constructor stores the settings and calls Generate once. Generate first scatters
 * some seed points evenly over the area, then adds the remaining points by offsetting copies of
 * points already in the list, keeping only those that land inside the rectangle.
 */
using System;
using System.Collections.Generic;

namespace MapModel
{
    public class Clumping : List<Coordinate>
    {
        Coordinate _upper_left;
        Coordinate _lower_right;
        double _coverage;
        double _size;
        double _clumping;
        double _direction;
        double _strength;

        private void Generate()
        {
            var random = new Random();
            double width = _lower_right.X - _upper_left.X;
            double height = _lower_right.Y - _upper_left.Y;
            // The target count is coverage times area divided by size squared: coverage 0.5 over a
            // 100 by 100 area with size 10 gives 50 points.
            int number = (int)(_coverage * width * height / (_size * _size));
            // Clumping sets the share of evenly scattered seeds: with 50 points and clumping 0.8
            // there are 10 seeds. At least one seed is placed, so the copying step has a point to
            // start from.
            int loop = (int)(number * (1.0D - _clumping));
            if (loop == 0) loop = 1;

            for (; loop-- > 0;)
            {
                double x = _upper_left.X + random.NextDouble() * width;
                double y = _upper_left.Y + random.NextDouble() * height;
                this.Add(new Coordinate(x, y));
            }

            for (int i = this.Count;i < number;)
            {
                // Picks an index from 0 to i minus one. This is an existing point, because i only
                // rises together with Add.
                int index = (int)(i * random.NextDouble());

                try
                {

                    Coordinate coordinate = this[index];
                    // The offset reaches up to 2·size·strength along the direction and up to
                    // 2·size across it. It is then rotated by the direction angle in radians.
                    var distance = 2.0D * this._size * this._strength * (1.0D - 2.0D * random.NextDouble());
                    var orthogonal_distance = 2.0D * this._size * (1.0D - 2.0D * random.NextDouble());
                    var x = coordinate.X + Math.Cos(this._direction) * distance - Math.Sin(this._direction) * orthogonal_distance;
                    var y = coordinate.Y + Math.Sin(this._direction) * distance + Math.Cos(this._direction) * orthogonal_distance;

                    // An offset point that falls outside the bounds is dropped, and i is not
                    // advanced, so another attempt is made.
                    if (this._upper_left.X <= x
                        && x <= this._lower_right.X
                        && this._upper_left.Y <= y
                        && y <= this._lower_right.Y)
                    {
                        this.Add(new Coordinate(x, y));
                        i++;
                    }
                }
                catch { }
            }
        }

        public Clumping(Coordinate upper_left, Coordinate lower_right,
            double coverage, double size, double clumping, double direction, double strength)
        {
            this._upper_left = upper_left;
            this._lower_right = lower_right;
            this._coverage = coverage;
            this._size = size;
            this._clumping = clumping;
            this._direction = direction;
            this._strength = strength;

            this.Generate();
        }
    }
}
