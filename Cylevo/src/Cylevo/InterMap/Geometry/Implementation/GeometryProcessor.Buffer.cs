/*
 * Builds buffer outlines around points, polylines and polygons, tests whether an axis-aligned
 * rectangle lies inside a polygon, and checks a primitive's parts for crossings. BufferInit must
 * run before any buffer call, because it sets the arc step count and the rotation cosine and sine
 * that every contour generator shares. Each Buffer method calls Init and adds one closed offset
 * contour per point, line or ring as the first operand. It then finds the crosses among those
 * contours, filters them in SelectBuffer with the Positive fill rule, and builds the result with
 * BuildPolygonPrimitive. The self-cross checks go through the parts in pairs and stop at the first
 * crossing found.
 */
using System;
using System.Drawing;
using System.Linq;

namespace Cylevo.InterMap.Geometry.Implementation
{
  internal partial class GeometryProcessor
  {
    /// <summary>
    /// Returns true when the rectangle lies inside the polygon. The cheap tests come first: the
    /// polygon extent must contain the rectangle, and the rectangle centre must be inside the
    /// polygon. After that it is enough to show that no edge of any part enters the rectangle, and
    /// the walk below checks this edge by edge.
    /// </summary>
    public bool IsInsideRectanglePolygon(ExtentF extent, Primitive primitive)
    {
      if (!primitive.Extent.Contains(extent))
        return false;

      float x0 = extent.XMin;
      float y0 = extent.YMin;
      float x1 = extent.XMax;
      float y1 = extent.YMax;

      if (!ContourOperations.IsPointInsidePolygon(new PointF((x1 + x0) * 0.5f, (y1 + y0) * 0.5f), primitive, false))
        return false;

      // The walk tracks the current vertex by one outside half-plane it lies in: west of XMin,
      // east of XMax, south of YMin or north of YMax. A vertex may lie in two of them; the state
      // only needs one that the current edge has not yet left.
      const int west = 0;
      const int east = 1;
      const int south = 2;
      const int north = 3;

      int partCount = primitive.Count;
      for (int i = 0; i < partCount; i++)
      {
        var points = primitive[i].Points;
        int pointCount = primitive[i].Count;
        // Parts with fewer than three points enclose nothing and are skipped.
        if (pointCount < 3)
          continue;
        // pp1n indexes the end point of the current edge. The walk starts with the closing edge
        // from the last point to point 0, so each of the pointCount edges is visited once.
        int pp1n = 0;
        float x2 = points[pointCount - 1].X;
        float y2 = points[pointCount - 1].Y;
        float x3 = points[0].X;
        float y3 = points[0].Y;

        int side;
        // The starting vertex takes the first outside half-plane it falls in. A vertex inside the
        // rectangle or on its border means the polygon reaches the rectangle, so the answer is
        // false.
        if (x2 < x0) // P1.x < minX
          side = west;
        else if (x2 > x1) // P1.x > maxX
          side = east;
        else if (y2 < y0) // P1.y < minY
          side = south;
        else if (y2 > y1) // P1.y > maxY
          side = north;
        else
          return false;

        // Each pass tests the edge (x2,y2)-(x3,y3) against the current side. If the end point
        // stays in that half-plane, the switch breaks and the walk advances. Otherwise cross
        // products place the edge's crossing of the side line relative to the two corners. Past a
        // corner, the state switches side and continue re-tests the same edge. Between the
        // corners, the edge cuts the rectangle and false is returned.
        while (true)
        {
          switch (side)
          {
            case west:
              // Действия, если P2.x > minX:
              if (x3 > x0)
              {
                // Example: rectangle 0..10 both ways and edge (-5,5) to (5,-15). The left product
                // is 5*(-20) = -100 and the right one is (-5)*10 = -50. Since -100 <= -50, the
                // edge meets x = 0 at y = -5, below the south side, so the state becomes south.
                // There -15 > 0 fails, and the walk moves on.
                if ((x0 - x2) * (y3 - y2) <= (y0 - y2) * (x3 - x2))
                {
                  // Equal products mean the edge meets x = XMin exactly at y = YMin. This counts
                  // as entering only when the start vertex is itself below YMin; the later
                  // branches treat their corners the same way.
                  if ((x0 - x2) * (y3 - y2) == (y0 - y2) * (x3 - x2) && y2 < y0) // Проверка совпадения угла с краем (но только снизу)
                    return false;
                  side = south;
                  continue;
                }
                // The crossing is at or above YMax, so the edge passes north of the rectangle.
                if ((x0 - x2) * (y3 - y2) >= (y1 - y2) * (x3 - x2))
                {
                  if ((x0 - x2) * (y3 - y2) == (y1 - y2) * (x3 - x2) && y2 > y1) // Проверка совпадения угла с краем (но только сверху)
                    return false;
                  side = north;
                  continue;
                }
                // The crossing falls strictly between YMin and YMax, so the edge cuts the west
                // side.
                return false;
              }
              break;

            case east:
              // Действия, если P2.x < maxX:
              if (x3 < x1)
              {
                // Mirror of the west case for an edge coming back over x = XMax, with the
                // comparison directions reversed.
                if ((x1 - x2) * (y3 - y2) >= (y0 - y2) * (x3 - x2))
                {
                  if ((x1 - x2) * (y3 - y2) == (y0 - y2) * (x3 - x2) && y2 < y0)
                    return false;
                  side = south;
                  continue;
                }
                if ((x1 - x2) * (y3 - y2) <= (y1 - y2) * (x3 - x2))
                {
                  if ((x1 - x2) * (y3 - y2) == (y1 - y2) * (x3 - x2) && y2 > y1)
                    return false;
                  side = north;
                  continue;
                }
                return false;
              }
              break;

            case south:
              // Действия, если P2.y > minY:
              if (y3 > y0)
              {
                // The south and north cases repeat the test with x and y swapped: where the edge
                // meets y = YMin or y = YMax is compared with XMin and XMax.
                if ((y0 - y2) * (x3 - x2) <= (x0 - x2) * (y3 - y2))
                {
                  if ((y0 - y2) * (x3 - x2) == (x0 - x2) * (y3 - y2) && x2 < x0)
                    return false;
                  side = west;
                  continue;
                }
                if ((y0 - y2) * (x3 - x2) >= (x1 - x2) * (y3 - y2))
                {
                  if ((y0 - y2) * (x3 - x2) == (x1 - x2) * (y3 - y2) && x2 > x1)
                    return false;
                  side = east;
                  continue;
                }
                return false;
              }
              break;

            case north:
              // Действия, если P2.y < maxY:
              if (y3 < y1)
              {
                if ((y1 - y2) * (x3 - x2) >= (x0 - x2) * (y3 - y2))
                {
                  if ((y1 - y2) * (x3 - x2) == (x0 - x2) * (y3 - y2) && x2 < x0)
                    return false;
                  side = west;
                  continue;
                }
                if ((y1 - y2) * (x3 - x2) <= (x1 - x2) * (y3 - y2))
                {
                  if ((y1 - y2) * (x3 - x2) == (x1 - x2) * (y3 - y2) && x2 > x1)
                    return false;
                  side = east;
                  continue;
                }
                return false;
              }
              break;
          }

          // Once the edge ending at the last point has been tested, the part is done.
          if (++pp1n >= pointCount)
            break;
          x2 = x3;
          y2 = y3;
          x3 = points[pp1n].X;
          y3 = points[pp1n].Y;
        }
      }
      // No edge of any part entered the rectangle.
      return true;
    }

    /// <summary>
    /// Prepares the shared arc data: one step turns by 2*pi/roundPointsCount, applied as a rotation
    /// with _BufferRoundCos and _BufferRoundSin. A count of zero gives an infinite step, and the
    /// cosine and sine become NaN.
    /// </summary>
    public void BufferInit(int roundPointsCount)
    {
      _BufferRoundPointsCount = roundPointsCount;

      float angleStep = (float) (2.0 * Math.PI / roundPointsCount);
      float roundCos = (float) Math.Cos(angleStep);
      float roundSin = (float) Math.Sin(angleStep);
      // SqrDist(cos - 1, sin) measures the step from (1,0) to the next point on a unit circle;
      // with 4 points that vector is (-1,1). Scaled by STEP_SCALE squared, it becomes a
      // per-unit-radius threshold that the generators multiply by distance squared.
      _BufferRoundPointsSqrStep = (float)SqrDist(roundCos - 1, roundSin) * STEP_SCALE * STEP_SCALE;
      _BufferRoundCos = roundCos;
      _BufferRoundSin = roundSin;
      
    }

    /// <summary>
    /// Each ring becomes an offset contour with rounded outer joins. Crosses must be found before
    /// SelectBuffer can filter them.
    /// </summary>
    public Primitive BufferPolygon(Primitive primitive, float distance)
    {
      Init();

      for (int i = 0; i < primitive.Count; i++)
        AddPolygonBufferContour(primitive[i].Points, Operand.First, distance);

      FindCrosses();
      SelectBuffer();

      return BuildPolygonPrimitive();
    }

    /// <summary>
    /// Each part becomes one closed outline around it, with round caps at both ends.
    /// </summary>
    public Primitive BufferPolyline(Primitive primitive, float distance)
    {
      Init();

      for (int i = 0; i < primitive.Count; i++)
        AddLineBufferContour(primitive[i].Points, Operand.First, distance);

      FindCrosses();
      SelectBuffer();

      return BuildPolygonPrimitive();
    }

    /// <summary>
    /// Every vertex of every part becomes its own circle of _BufferRoundPointsCount vertices.
    /// </summary>
    public Primitive BufferPoint(Primitive primitive, float distance)
    {
      Init();

      for (int i = 0; i < primitive.Count; i++)
      {
        Part part = primitive[i];
        for (int j = 0; j < part.Count; j++)
          AddPointBufferContour(part[j], Operand.First, distance);
      }

      FindCrosses();
      SelectBuffer();

      return BuildPolygonPrimitive();
    }

    /// <summary>
    /// The setup steps run in order: selection elements, the first-operand vertex index and the
    /// reversed-vertex flags must all exist before CalculateCrossSelectionCount counts over them.
    /// </summary>
    private void SelectBuffer()
    {
      _FillCrossSelectionElements();

      int firstVerticesCount;
      int[] firstVertices = _BuildVertexIndexForOperand(out firstVerticesCount, Operand.First);
      FillIsReversedVertexFlags();

      CalculateCrossSelectionCount(_CrossSelection, 0, _CrossesCount, firstVertices, 0, firstVerticesCount, FillRules.Positive);

      // The loop below reads FirstCount, so all pending tasks are awaited first.
      _WaitForAllTasks();

      for (int i = 0; i < _CrossesCount; i++)
      {
        CrossSelectionElement crossSelectionElement = _CrossSelection[i];

        int index = crossSelectionElement.CrossIndex;
        // Only crosses still active in the forward direction are examined.
        if ((_Crosses[index].Flags & CrossFlags.ForwardActive) != 0)
        {
          int min;
          int max;
          // Валидность кросса проверяется кол-вом отдельных групп кроссов на дуге. 
          // Если хотя бы одна из них заканчивается снаружи фигуры, то кросс выкидывается.
          GroupCrosses(out min, out max, index);
          // A cross survives only when GroupCrosses reports a positive min and its FirstCount
          // equals that min. A zero or negative min, or any other count, disables its forward
          // direction.
          if (min > 0)
          {
            if (crossSelectionElement.FirstCount != min)
              CrossDisableForward(index);
          }
          else
            CrossDisableForward(index);
        }
      }
    }

    /// <summary>
    /// Emits a closed circle by repeated rotation of the radius vector. Example: point (0,0),
    /// distance 1 and 4 round points give (1,0), (0,1), (-1,0), (0,-1).
    /// </summary>
    private void AddPointBufferContour(PointF point, Operand operand, float distance)
    {
      int count = _BufferRoundPointsCount;
      float pointX = point.X;
      float pointY = point.Y;
      float x = pointX + distance;
      float y = pointY;
      ContourBegin();
      ContourAddNoiseVertex(x, y);
      for (int i = 1; i < count; i++)
      {
        // Each step rotates the previous vertex, so float rounding builds up around the circle.
        float cos = x - pointX;
        float sin = y - pointY;
        x = pointX + cos * _BufferRoundCos - sin * _BufferRoundSin;
        y = pointY + cos * _BufferRoundSin + sin * _BufferRoundCos;
        ContourAddNoiseVertex(x, y);
      }
      ContourEnd(true, operand);
    }

    /// <summary>
    /// Builds one closed contour that runs along one side of the line and back along the other. A
    /// polyline with fewer than two points adds nothing.
    /// </summary>
    private void AddLineBufferContour(PointF[] line, Operand operand, float distance)
    {
      int count = line.Length;
      if (count < 2)
        return;

      // lengthMin is the squared chord of one arc step at radius distance. With 4 round points and
      // distance 2, it is 4 times the unit-circle threshold from BufferInit.
      float lengthMin = distance * distance * _BufferRoundPointsSqrStep;

      // The walk starts with the first segment reversed, so the first join, at line[0], is a
      // U-turn and produces the start cap.
      float x1 = line[1].X;
      float y1 = line[1].Y;
      float x2 = line[0].X;
      float y2 = line[0].Y;
      float dx = x2 - x1;
      float dy = y2 - y1;
      float dindex = (float)Math.Sqrt(dx * dx + dy * dy);
      // Consecutive duplicate points give a zero-length segment with no direction, and the method
      // throws.
      if (dindex == 0)
        throw new Exception("Ошибка во входных данных");
      dx /= dindex;
      dy /= dindex;
      // The offset (dy, -dx) is the unit direction turned a quarter turn clockwise in y-up axes.
      // For example, direction (1,0) and distance 2 give an offset of (0,-2).
      float xs = x1 + dy * distance;
      float ys = y1 - dx * distance;
      float xe = x2 + dy * distance;
      float ye = y2 - dx * distance;

      ContourBegin();
      // Each iteration handles the join at (x2,y2). The previous segment is offset as
      // (xs,ys)-(xe,ye), and the next segment (x2,y2)-(xNext,yNext) as
      // (xsNext,ysNext)-(xeNext,yeNext).
      for (int i = 1; i < count; i++)
      {
        float xNext = line[i].X;
        float yNext = line[i].Y;

        dx = xNext - x2;
        dy = yNext - y2;
        dindex = (float)Math.Sqrt(dx * dx + dy * dy);
        if (dindex == 0)
          throw new Exception("Ошибка во входных данных");
        dx /= dindex;
        dy /= dindex;

        float xsNext = x2 + dy * distance;
        float ysNext = y2 - dx * distance;
        float xeNext = xNext + dy * distance;
        float yeNext = yNext - dx * distance;

        // The sign of area0 gives the turn direction at the join. area1/area0 and area2/area0 are
        // the parameters of the intersection of the two offset lines.
        double area0 = Det(x2 - x1, x2 - xNext, y2 - y1, y2 - yNext);
        double area1 = Det(xsNext - xs, x2 - xNext, ysNext - ys, y2 - yNext);
        double area2 = Det(x2 - x1, xsNext - xs, y2 - y1, ysNext - ys);

        if (area0 > 0)
        {
          // The offsets overlap on this turn. If the intersection lies within both offset
          // segments, that single point replaces both end points. Otherwise both ends are kept,
          // and the resulting loop is left to FindCrosses and SelectBuffer.
          if (area1 >= 0 && area1 <= area0 && area2 >= 0 && area2 <= area0)
          {
            double t = area1 / area0;
            float x = (float)(xs + t * (xe - xs));
            float y = (float)(ys + t * (ye - ys));
            ContourAddNoiseVertex(x, y);
          }
          else
          {
            ContourAddNoiseVertex(xe, ye);
            ContourAddNoiseVertex(xsNext, ysNext);
          }
        }
        else if (area0 < 0)
        {
          // The offsets open a gap on this turn. A gap of at most one arc step gets the
          // offset-line intersection; a wider one gets an arc around (x2,y2).
          if (SqrDist(xe - xsNext, ye - ysNext) <= lengthMin)
          {
            double t = area1 / area0;
            float x = (float)(xs + t * (xe - xs));
            float y = (float)(ys + t * (ye - ys));
            ContourAddNoiseVertex(x, y);
          }
          else
          {
            float prevX = xe;
            float prevY = ye;
            // The arc rotates from (xe,ye). It stops once it is within one step of
            // (xsNext,ysNext), or after _BufferRoundPointsCount - 1 steps, so it never exceeds a
            // full turn.
            for (int j = 1; j < _BufferRoundPointsCount; j++)
            {
              ContourAddNoiseVertex(prevX, prevY);
              if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin)
                break;

              float dxTemp = prevX - x2;
              float dyTemp = prevY - y2;
              prevX = x2 + dxTemp * _BufferRoundCos - dyTemp * _BufferRoundSin;
              prevY = y2 + dxTemp * _BufferRoundSin + dyTemp * _BufferRoundCos;
            }
            // If the arc ended within a MIN_BUFFER_SEGMENT fraction of a step from xsNext,
            // decrementing _VerticesCount discards the last arc vertex. No vertex then sits almost
            // on top of the next one.
            if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin * MIN_BUFFER_SEGMENT * MIN_BUFFER_SEGMENT)
              _VerticesCount--;

            ContourAddNoiseVertex(xsNext, ysNext);
          }
        }
        else
        {
          // On a straight continuation the offsets are collinear. Opposite offset directions mean
          // the path doubles back, and a half-turn cap is drawn. The same direction adds nothing,
          // because xe then equals xsNext.
          if ((xe - xs) * (xeNext - xsNext) + (ye - ys) * (yeNext - ysNext) < 0)
          {
            float prevX = xe;
            float prevY = ye;
            for (int j = 1; j < _BufferRoundPointsCount; j++)
            {
              ContourAddNoiseVertex(prevX, prevY);
              if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin)
                break;

              float dxTemp = prevX - x2;
              float dyTemp = prevY - y2;
              prevX = x2 + dxTemp * _BufferRoundCos - dyTemp * _BufferRoundSin;
              prevY = y2 + dxTemp * _BufferRoundSin + dyTemp * _BufferRoundCos;
            }
            if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin * MIN_BUFFER_SEGMENT * MIN_BUFFER_SEGMENT)
              _VerticesCount--;

            ContourAddNoiseVertex(xsNext, ysNext);
          }
        }
        x1 = x2;
        y1 = y2;
        x2 = xNext;
        y2 = yNext;
        xs = xsNext;
        ys = ysNext;
        xe = xeNext;
        ye = yeNext;
      }

      // The reverse pass flips every direction, so the offsets land on the other side. Its first
      // join, at the last point, is a U-turn that draws the end cap. Its last join is at line[1],
      // and the contour then closes onto the start cap.
      for (int i = count - 2; i >= 0; i--)
      {
        float xNext = line[i].X;
        float yNext = line[i].Y;

        dx = xNext - x2;
        dy = yNext - y2;
        dindex = (float)Math.Sqrt(dx * dx + dy * dy);
        if (dindex == 0)
          throw new Exception("Ошибка во входных данных");
        dx /= dindex;
        dy /= dindex;

        float xsNext = x2 + dy * distance;
        float ysNext = y2 - dx * distance;
        float xeNext = xNext + dy * distance;
        float yeNext = yNext - dx * distance;

        double area0 = Det(x2 - x1, x2 - xNext, y2 - y1, y2 - yNext);
        double area1 = Det(xsNext - xs, x2 - xNext, ysNext - ys, y2 - yNext);
        double area2 = Det(x2 - x1, xsNext - xs, y2 - y1, ysNext - ys);

        if (area0 > 0)
        {
          if (area1 >= 0 && area1 <= area0 && area2 >= 0 && area2 <= area0)
          {
            double t = area1 / area0;
            float x = (float)(xs + t * (xe - xs));
            float y = (float)(ys + t * (ye - ys));
            ContourAddNoiseVertex(x, y);
          }
          else
          {
            ContourAddNoiseVertex(xe, ye);
            ContourAddNoiseVertex(xsNext, ysNext);
          }
        }
        else if (area0 < 0)
        {
          if (SqrDist(xe - xsNext, ye - ysNext) <= lengthMin)
          {
            double t = area1 / area0;
            float x = (float)(xs + t * (xe - xs));
            float y = (float)(ys + t * (ye - ys));
            ContourAddNoiseVertex(x, y);
          }
          else
          {
            float prevX = xe;
            float prevY = ye;
            for (int j = 1; j < _BufferRoundPointsCount; j++)
            {
              ContourAddNoiseVertex(prevX, prevY);
              if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin)
                break;

              float dxTemp = prevX - x2;
              float dyTemp = prevY - y2;
              prevX = x2 + dxTemp * _BufferRoundCos - dyTemp * _BufferRoundSin;
              prevY = y2 + dxTemp * _BufferRoundSin + dyTemp * _BufferRoundCos;
            }
            if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin * MIN_BUFFER_SEGMENT * MIN_BUFFER_SEGMENT)
              _VerticesCount--;

            ContourAddNoiseVertex(xsNext, ysNext);
          }
        }
        else
        {
          if ((xe - xs) * (xeNext - xsNext) + (ye - ys) * (yeNext - ysNext) < 0)
          {
            float prevX = xe;
            float prevY = ye;
            for (int j = 1; j < _BufferRoundPointsCount; j++)
            {
              ContourAddNoiseVertex(prevX, prevY);
              if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin)
                break;

              float dxTemp = prevX - x2;
              float dyTemp = prevY - y2;
              prevX = x2 + dxTemp * _BufferRoundCos - dyTemp * _BufferRoundSin;
              prevY = y2 + dxTemp * _BufferRoundSin + dyTemp * _BufferRoundCos;
            }
            if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin * MIN_BUFFER_SEGMENT * MIN_BUFFER_SEGMENT)
              _VerticesCount--;

            ContourAddNoiseVertex(xsNext, ysNext);
          }
        }
        x1 = x2;
        y1 = y2;
        x2 = xNext;
        y2 = yNext;
        xs = xsNext;
        ys = ysNext;
        xe = xeNext;
        ye = yeNext;
      }
      ContourEnd(true, operand);
    }

    /// <summary>
    /// Offsets one ring outward by distance with rounded outer joins.
    /// </summary>
    private void AddPolygonBufferContour(PointF[] polygon, Operand operand, float distance)
    {
      polygon = DeleteZeroDistance(polygon);
      int count = polygon.Length;
      if (count < 3)
        return;

      double area = GetContourArea(polygon);
      // Rings with non-positive area no larger in size than a circle of radius distance are
      // dropped. With distance 1, area -2 is dropped and area -4 is kept.
      if (area <= 0 && area >= -distance * distance * Math.PI)
        return;

      float lengthMin = distance * distance * _BufferRoundPointsSqrStep;

      // doLoop stays true until some join draws an arc; a joint drawn as a single miter point
      // leaves it set.
      bool doLoop = true;

      // Starting from the segment count-2 to count-1 makes iteration 0 handle the join at the last
      // vertex, so the final iteration handles polygon[count-2] and every vertex is joined once.
      float x1 = polygon[count - 2].X; // Предыдущий предыдущий обрабатываемый контура
      float y1 = polygon[count - 2].Y;
      float x2 = polygon[count - 1].X; // Предыдущий обрабатываемый контура
      float y2 = polygon[count - 1].Y;
      float dx = x2 - x1;
      float dy = y2 - y1;
      float dindex = (float)Math.Sqrt(dx * dx + dy * dy);
      if (dindex == 0)
        throw new Exception("Ошибка во входных данных");
      dx /= dindex;
      dy /= dindex;
      
      float xs = x1 + dy * distance;
      float ys = y1 - dx * distance;
      float xe = x2 + dy * distance;
      float ye = y2 - dx * distance;

      ContourBegin();
      for (int i = 0; i < count; i++)
      {
        float xNext = polygon[i].X;
        float yNext = polygon[i].Y;

        dx = xNext - x2;
        dy = yNext - y2;
        dindex = (float) Math.Sqrt(dx * dx + dy * dy);
        if (dindex == 0)
          throw new Exception("Ошибка во входных данных");
        dx /= dindex;
        dy /= dindex;

        float xsNext = x2 + dy * distance;
        float ysNext = y2 - dx * distance;
        float xeNext = xNext + dy * distance;
        float yeNext = yNext - dx * distance;

        double area0, area1, area2;
        // If no earlier join drew an arc, the final join is always drawn as an arc, whatever the
        // turn direction.
        if (i == count - 1 && doLoop)
        {
          float prevX = xe;
          float prevY = ye;
          for (int j = 1; j < _BufferRoundPointsCount; j++)
          {
            ContourAddNoiseVertex(prevX, prevY);
            if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin)
              break;

            float dxTemp = prevX - x2;
            float dyTemp = prevY - y2;
            prevX = x2 + dxTemp * _BufferRoundCos - dyTemp * _BufferRoundSin;
            prevY = y2 + dxTemp * _BufferRoundSin + dyTemp * _BufferRoundCos;
          }
          if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin * MIN_BUFFER_SEGMENT * MIN_BUFFER_SEGMENT)
            _VerticesCount--;

          ContourAddNoiseVertex(xsNext, ysNext);
        }
        else
        {
          // The join is classified as in the polyline version: overlapping offsets, a gap on the
          // outer side, or a straight doubling back.
          area0 = Det(x2 - x1, x2 - xNext, y2 - y1, y2 - yNext);
          area1 = Det(xsNext - xs, x2 - xNext, ysNext - ys, y2 - yNext);
          area2 = Det(x2 - x1, xsNext - xs, y2 - y1, ysNext - ys);
          if (area0 > 0)
          {
            if (area1 >= 0 && area1 <= area0 && area2 >= 0 && area2 <= area0)
            {
              double t = area1 / area0;
              float x = (float) (xs + t * (xe - xs));
              float y = (float) (ys + t * (ye - ys));
              ContourAddNoiseVertex(x, y);
            }
            else
            {
              ContourAddNoiseVertex(xe, ye);
              ContourAddNoiseVertex(xsNext, ysNext);
            }
          }
          else if (area0 < 0)
          {
            if (SqrDist(xe - xsNext, ye - ysNext) <= lengthMin)
            {
              double t = area1 / area0;
              float x = (float) (xs + t * (xe - xs));
              float y = (float) (ys + t * (ye - ys));
              ContourAddNoiseVertex(x, y);
            }
            else
            {
              doLoop = false;
              float prevX = xe;
              float prevY = ye;
              for (int j = 1; j < _BufferRoundPointsCount; j++)
              {
                ContourAddNoiseVertex(prevX, prevY);
                if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin)
                  break;

                float dxTemp = prevX - x2;
                float dyTemp = prevY - y2;
                prevX = x2 + dxTemp * _BufferRoundCos - dyTemp * _BufferRoundSin;
                prevY = y2 + dxTemp * _BufferRoundSin + dyTemp * _BufferRoundCos;
              }
              if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin * MIN_BUFFER_SEGMENT * MIN_BUFFER_SEGMENT)
                _VerticesCount--;

              ContourAddNoiseVertex(xsNext, ysNext);
            }
          }
          else if ((xe - xs)*(xeNext - xsNext) + (ye - ys)*(yeNext - ysNext) < 0)
          {
            // A doubling back at a vertex draws a half-turn arc, which also clears doLoop.
            doLoop = false;
            float prevX = xe;
            float prevY = ye;
            for (int j = 1; j < _BufferRoundPointsCount; j++)
            {
              ContourAddNoiseVertex(prevX, prevY);
              if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin)
                break;

              float dxTemp = prevX - x2;
              float dyTemp = prevY - y2;
              prevX = x2 + dxTemp * _BufferRoundCos - dyTemp * _BufferRoundSin;
              prevY = y2 + dxTemp * _BufferRoundSin + dyTemp * _BufferRoundCos;
            }
            if (SqrDist(xsNext - prevX, ysNext - prevY) <= lengthMin * MIN_BUFFER_SEGMENT * MIN_BUFFER_SEGMENT)
              _VerticesCount--;

            ContourAddNoiseVertex(xsNext, ysNext);
          }
        }
        x1 = x2;
        y1 = y2;
        x2 = xNext;
        y2 = yNext;
        xs = xsNext;
        ys = ysNext;
        xe = xeNext;
        ye = yeNext;
      }
      // ContourEnd(true, operand) adds the ring's contour as the given operand.
      ContourEnd(true, operand);
    }

    // Поиск самопересечений ------------------------------------

    public bool CheckForSelfCrossesPolygon(Primitive primitive)
    {
      // Each unordered pair of parts is tested once using their precomputed bounds, and then each
      // part against itself. The method returns true at the first crossing.
      int partCount = primitive.Count;
      ExtentF[] bounds = GetPartsBounds(primitive);
      for (int i = 0; i < partCount; i++)
      {
        PointF[] points = primitive[i].Points;
        for (int j = i + 1; j < partCount; j++)
        {
          PointF[] p = primitive[j].Points;
          if (CheckCrosses(points, true, bounds[i], p, true, bounds[j]))
            return true;
        }
        if (CheckCrosses(points, true, bounds[i]))
          return true;
      }
      return false;
    }
    /// <summary>
    /// Follows the polygon check, passing false for both flags where the polygon check passes true.
    /// </summary>
    public bool CheckForSelfCrossesPolyline(Primitive primitive)
    {
      int partCount = primitive.Count;
      ExtentF[] bounds = GetPartsBounds(primitive);
      for (int i = 0; i < partCount; i++)
      {
        PointF[] points = primitive[i].Points;
        for (int j = i + 1; j < partCount; j++)
        {
          PointF[] p = primitive[j].Points;
          if (CheckCrosses(points, false, bounds[i], p, false, bounds[j]))
            return true;
        }
        if (CheckCrosses(points, false, bounds[i]))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Tests every pair of parts with CheckCrossesPoints, then each part alone, without bounds. The
    /// method returns true at the first hit.
    /// </summary>
    public bool CheckForSelfCrossesPoint(Primitive primitive)
    {
      int partCount = primitive.Count;
      for (int i = 0; i < partCount; i++)
      {
        PointF[] points = primitive[i].Points;
        for (int j = i + 1; j < partCount; j++)
        {
          PointF[] p = primitive[j].Points;
          if (CheckCrossesPoints(points, p))
            return true;
        }
        if (CheckCrossesPoints(points))
          return true;
      }
      return false;
    }

  }
}
