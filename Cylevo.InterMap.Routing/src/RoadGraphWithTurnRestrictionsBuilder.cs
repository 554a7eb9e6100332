/*
 * Builds a road graph that honours turn restrictions by splitting each restricted junction vertex
 * into separate arrival and departure vertices for every edge there, joined only by arcs for
 * allowed turns. Restrictions are collected with AddRestriction after Begin. When BuildDigraph
 * runs, ApplyRestrictions matches each restriction to the shared vertex nearest its JointLocation
 * and fills a from-edge by to-edge permission matrix for that vertex. _SplitConjunction then moves
 * the edge arcs onto the new vertices and adds the turn arcs. End attaches the collected turns to
 * the graph, and its cast relies on ConstructRoadGraph.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cylevo.InterMap.Geometry;

namespace Cylevo.InterMap.Routing {
  public class RoadGraphWithTurnRestrictionsBuilder : RoadGraphBuilder {
    /// <summary>
    /// Restrictions added since the last Begin; they take effect only when BuildDigraph runs.
    /// </summary>
    List<TurnRestriction> _Restrictions = new List<TurnRestriction>();
    /// <summary>
    /// One record for each turn arc that _SplitConjunction adds, gathered across all junctions; End
    /// copies them into the graph.
    /// </summary>
    List<RoadGraphWithTurnRestrictions.RoadTurn> _Turns = new List<RoadGraphWithTurnRestrictions.RoadTurn>();
    /// <summary>
    /// The road edge array being rewired; it is set only while ApplyRestrictions runs and is
    /// cleared in its finally block.
    /// </summary>
    RoadGraph.RoadEdge[] _RoadEdges;

    /// <summary>
    /// Добавляет запрет поворота из одного сегмента дороги в другой.
    /// </summary>
    /// <param name="turnRestriction">Описание запрета.</param>
    public void AddRestriction(TurnRestriction turnRestriction) {
      _Restrictions.Add(turnRestriction);
    }

    /// <summary>
    /// Ввод графа. Описание графа.
    /// </summary>
    public override void Begin() {
      base.Begin();
      // Because of this clearing, any restriction added before Begin is dropped.
      _Restrictions.Clear();
      _Turns.Clear();
    }

    /// <summary>
    /// Завершение ввода графа. Построение графа.
    /// </summary>
    public override RoadGraph End() {
      var result = (RoadGraphWithTurnRestrictions)base.End();
      result.Turns = _Turns.ToArray();
      return result;
    }

    protected override Digraph BuildDigraph(out RoadGraph.RoadEdge[] roadEdges) {
      var result = base.BuildDigraph(out roadEdges);
      // Restrictions are applied after the base builder has produced the digraph and roadEdges,
      // since matching needs edge ids, endpoints and geometry.
      ApplyRestrictions(result, roadEdges);
      return result;
    }

    /// <summary>
    /// Устанавливает запреты поворотов в графе.
    /// </summary>
    protected void ApplyRestrictions(Digraph digraph, RoadGraph.RoadEdge[] roadEdges) {
      try {
        _RoadEdges = roadEdges;

        // Maps a vertex to the indexes of every edge touching it, with each edge listed under both
        // of its ends.
        var connectedEdgesDict = new MultiDictionary<int, int>();

        // Keyed by edge Id, not by start vertex; edges with Id 0 are left out, so no restriction
        // can match them.
        var startDict = new MultiDictionary<long, int>();

        for (int a = 0; a < _RoadEdges.Length; a++) {
          var edge = _RoadEdges[a];
          connectedEdgesDict.Add(edge.Start, a);
          connectedEdgesDict.Add(edge.End, a);
          if (edge.Id != 0)
            startDict.Add(edge.Id, a);
        }

        var restrictionByVertex = new MultiDictionary<int, TurnRestriction>();

        // Формируем список запретов по вершинам.
        foreach (var turnRestriction in _Restrictions) {

          var a1 = startDict[turnRestriction.FromRoadSegmentId].Select(i => _RoadEdges[i]).ToArray();
          var a2 = startDict[turnRestriction.ToRoadSegmentId].Select(i => _RoadEdges[i]).ToArray();

          int g_vertex = -1;
          // Only a shared vertex whose endpoint lies strictly closer than 100.0, in GeoOp.Distance
          // units, to JointLocation qualifies; the nearest one wins, and the restriction is
          // dropped if none qualifies.
          double g_dist = 100.0;
          foreach (var edge1 in a1) {
            if (edge1.Geometry != null) {
              foreach (var edge2 in a2) {
                if (edge2.Geometry != null) {
                  // The joint point comes from edge1's geometry: its first point for its start and
                  // its last point for its end.
                  if (edge1.Start == edge2.Start || edge1.Start == edge2.End) {
                    var vertex = edge1.Start;
                    var p = (PointD)edge1.Geometry[0][0];
                    var dist = GeoOp.Distance(p, turnRestriction.JointLocation.Value);
                    if (dist < g_dist) {
                      g_dist = dist;
                      g_vertex = vertex;
                    }
                  }

                  if (edge1.End == edge2.Start || edge1.End == edge2.End) {
                    var vertex = edge1.End;
                    var p = (PointD)edge1.Geometry[0][edge1.Geometry[0].Count - 1];
                    var dist = GeoOp.Distance(p, turnRestriction.JointLocation.Value);
                    if (dist < g_dist) {
                      g_dist = dist;
                      g_vertex = vertex;
                    }
                  }
                }
              }
            }
          }

          if (g_vertex != -1) {
            restrictionByVertex.Add(g_vertex, turnRestriction);
          }
        }

        // Split vertices are numbered after the existing ones and turn arcs after the two arc keys
        // per road edge; both counters carry on across junctions.
        var nextVertex = digraph.VerticesCount;
        var nextArc = _RoadEdges.Length * 2;

        digraph.IsAutoExpand = true;

        // Обработка
        foreach (var vertex in restrictionByVertex.Keys) {
          var conjunction = restrictionByVertex[vertex].ToArray();

          if (conjunction.Length == 0) {
            continue;
          }

          var edges = connectedEdgesDict[vertex].Select(i => _RoadEdges[i]).ToArray();

          // matrix[row, col] true allows a turn from edges[row] into edges[col]; any cell left
          // false gets no turn arc.
          var matrix = new bool[edges.Length, edges.Length];

          for (int row = 0; row < edges.Length; row++) {
            var edgeFrom = edges[row];

            // A one-way edge that starts at this vertex cannot be arrived along, so its row stays
            // all false.
            if (!edgeFrom.IsOneWay || edgeFrom.Start != vertex) {
              bool have_only = false;
              bool have_no = false;

              foreach (var restriction in conjunction) {
                if (restriction.FromRoadSegmentId == edgeFrom.Id) {
                  if (restriction.RestrictionType == TurnRestrictionType.No) {
                    have_no = true;
                  } else if (restriction.RestrictionType == TurnRestrictionType.Only) {
                    have_only = true;
                  } else {
                    throw new Exception();
                  }
                }
              }

              // If No and Only rules both come from the same edge, its row stays all false, which
              // closes every turn out of it.
              if (!(have_only && have_no)) {
                for (int col = 0; col < edges.Length; col++) {
                  var edgeTo = edges[col];

                  // A one-way edge that ends here cannot be left along, so its column stays false.
                  if (!edgeTo.IsOneWay || edgeTo.End != vertex) {
                    // Example: for two-way edges A, B and C with one No rule from A to B, row A
                    // becomes true, false, true, so the U-turn back onto A stays allowed. Rows B
                    // and C have no rule and are all true.
                    if (have_no) {
                      matrix[row, col] = !conjunction.Any(restriction => restriction.FromRoadSegmentId == edgeFrom.Id && restriction.ToRoadSegmentId == edgeTo.Id);
                    } else if (have_only) {
                      matrix[row, col] = conjunction.Any(restriction => restriction.FromRoadSegmentId == edgeFrom.Id && restriction.ToRoadSegmentId == edgeTo.Id);
                    } else { // !(have_no || have_only)
                      matrix[row, col] = true;
                    }
                  }
                }
              }
            }
          }

          _SplitConjunction(digraph, vertex, edges, matrix, ref nextVertex, ref nextArc);
        }
      } finally {
        _RoadEdges = null;
      }
    }

    /// <summary>
    /// Gives each edge i at the junction an arrival vertex vertexFrom[i] and a departure vertex
    /// vertexTo[i], moves the edge's arcs onto them, then links arrivals to departures with one arc
    /// per true matrix cell.
    /// </summary>
    private void _SplitConjunction(Digraph digraph, int vertex, RoadGraph.RoadEdge[] conjunctionEdges, bool[,] matrix, ref int nextVertex, ref int nextArc) {

      var vertexFrom = new int[conjunctionEdges.Length];
      var vertexTo = new int[conjunctionEdges.Length];

      // Example: with nextVertex at 100 and three edges, vertexFrom is 100, 102, 104, vertexTo is
      // 101, 103, 105, and nextVertex ends at 106.
      for (int i = 0; i < conjunctionEdges.Length; i++) {
        vertexFrom[i] = nextVertex;
        nextVertex += 1;
        vertexTo[i] = nextVertex;
        nextVertex += 1;
      }

      PointD t = PointD.Empty;

      // After this loop t holds the junction-end point of the last edge, and it becomes the
      // Location of every turn here; an edge that does not touch the vertex throws.
      for (int i = 0; i < conjunctionEdges.Length; i++) {
        var edge = conjunctionEdges[i];
        PointD q;

        if (edge.Start == vertex) {
          q = ((PointD)edge.Geometry[0][0]);
          var w = ((PointD)edge.Geometry[0][1]);
        } else if (edge.End == vertex) {
          q = ((PointD)edge.Geometry[0][edge.Geometry[0].Count - 1]);
          var w = ((PointD)edge.Geometry[0][edge.Geometry[0].Count - 2]);
        } else {
          throw new Exception();
        }

        t = q;
      }

      for (int i = 0; i < conjunctionEdges.Length; i++) {
        var edge = conjunctionEdges[i];

        // Arcs are removed using the current endpoints, before those endpoints change.
        digraph.RemoveArc(edge.FwdArc, edge.Start, edge.End);
        digraph.RemoveArc(edge.BwdArc, edge.ReverseStart, edge.ReverseEnd);

        // An edge that starts here now leaves from its departure vertex, and its reverse arc
        // arrives at its arrival vertex; the End case mirrors this, and an edge with both ends
        // here gets both changes.
        if (edge.Start == vertex) {
          edge.Start = vertexTo[i];
          edge.ReverseEnd = vertexFrom[i];
        }
        if (edge.End == vertex) {
          edge.End = vertexFrom[i];
          edge.ReverseStart = vertexTo[i];
        }

        digraph.AddArc(edge.FwdArc, edge.Start, edge.End);
        digraph.AddArc(edge.BwdArc, edge.ReverseStart, edge.ReverseEnd);

        // Writing back to _RoadEdges, which is the caller's roadEdges array, lets a later split at
        // the edge's other end remove the arcs by their updated endpoints; the slot FwdArc / 2 is
        // taken as the edge's index.
        conjunctionEdges[i] = edge;

        _RoadEdges[edge.FwdArc / 2] = edge;
      }

      for (int i = 0; i < conjunctionEdges.Length; i++) {
        for (int j = 0; j < conjunctionEdges.Length; j++) {
          if (matrix[i, j]) {
            // i -> j
            digraph.AddArc(nextArc, vertexFrom[i], vertexTo[j]);
            nextArc += 1;
            var turn = new RoadGraphWithTurnRestrictions.RoadTurn() { IsAllowed = true, FromVertex = vertexFrom[i], ToVertex = vertexTo[j] };
            turn.Location = t;
            _Turns.Add(turn);
          }
        }
      }
    }

    /// <summary>
    /// Returning this subclass is what lets End cast the result of base.End().
    /// </summary>
    protected override RoadGraph ConstructRoadGraph(Digraph digraph, IList<RoadGraph.RoadEdge> roads) {
      return new RoadGraphWithTurnRestrictions(digraph, roads.ToArray());
    }
  }
}
