/*
 * Triangulates a polygon and derives median (centre) lines and border polylines from that
 * triangulation, using one set of static arrays for vertices, edges, triangles and a quadtree, so
 * every public entry point locks a shared mutex and starts a one-shot timer first. Contours are
 * loaded as closed rings of Prev/Next links, indexed in a quadtree, and swept by Triangulate into
 * strips of paired vertices joined by explicit triangles at junctions, which two optimizer passes
 * then reshape. BuildTriangulation cuts strips and junctions into output triangles. BuildMedians
 * turns junctions into forks and follows each strip with maximal inscribed circles.
 * BuildLabelLines weights strips by area, keeps the largest connected group, joins its most
 * valuable path into one strip for the median, and walks its boundaries for border lines. Each
 * stage reads the links the previous one left, so the call order inside the entry points matters,
 * and every loop polls a timeout flag and throws once it is set.
 */
using System;
using System.Threading;
using System.Drawing;

namespace Cylevo.InterMap.Geometry.Utilities
{
    /// <summary>
    /// Представляет функции триангуляции фигур заданного типа :topic_name:`Primitive`.
    /// </summary>
    public class Triangulator
    {
        /// <summary>
        /// Представляет константу NIL.
        /// </summary>
        private const int NIL = -1;

        /// <summary>
        /// Представляет константу UNDEFINED.
        /// </summary>
        private const int UNDEFINED = -2;

        /// <summary>
        /// Представляет начальную емкость массива вершин.
        /// </summary>
        private const int VERTICES_INITIAL_CAPACITY = 1024;

        /// <summary>
        /// Представляет начальную емкость массива ребер.
        /// </summary>
        private const int EDGES_INITIAL_CAPACITY = 256;

        /// <summary>
        /// Представляет начальную емкость массива треугольников.
        /// </summary>
        private const int TRIANGLES_INITIAL_CAPACITY = 256;

        /// <summary>
        /// Представляет начальную емкость массива разделений.
        /// </summary>
        private const int DIVISIONS_INITIAL_CAPACITY = 256;

        /// <summary>
        /// Представляет начальный размер стека.
        /// </summary>
        private const int INITIAL_STACK_SIZE = 1024;

        /// <summary>
        /// Представляет начальную емкость списка полос срединных линий.
        /// </summary>
        private const int MEDIAN_PARTS_LIST_INITIAL_CAPACITY = 256;

        /// <summary>
        /// Представляет начальную емкость массива точек.
        /// </summary>
        private const int POINTS_INITIAL_CAPACITY = 256;

        /// <summary>
        /// Представляет вес для ребер, лежащих на разных границных линиях.
        /// </summary>
        private const float OPPOSITE_BORDERS_WEIGHT = 2.5f;

        /// <summary>
        /// Представляет вес для ребер, лежащих на соседних границных линиях.
        /// </summary>
        private const float ADJACENT_BORDERS_WEIGHT = 2.0f;

        /// <summary>
        /// Представляет вес для ребер, лежащих на одной границной линии.
        /// </summary>
        private const float SAME_BORDER_WEIGHT = 1.5f;

        /// <summary>
        /// Представляет вес для ребер, лежащих на границной линии.
        /// </summary>
        private const float BORDER_WEIGHT = 0.75f;

        /// <summary>
        /// Представляет вес для ребер, лежащих на тупиковых ветвях.
        /// </summary>
        private const float DEADLOCK_WEIGHT = 0.5f;

        /// <summary>
        /// Представляет вес для ребер, лежащих на разделяющих срединную линию ребрах.
        /// </summary>
        private const float SEPARATOR_WEIGHT = 0.25f;

        /// <summary>
        /// Представляет коэффициент итерации алгоритма максимизации окружности.
        /// </summary>
        private const float MAXIMIZE_CIRCLE_ITERATION = 0.9f;

        /// <summary>
        /// Представляет максимальную ширину круга при максимизации окружности.
        /// </summary>
        private const float MAXIMIZE_CIRCLE_DELTA = 1.0f;

        /// <summary>
        /// Представляет параметр epsilon алгоритма поиска центра разветвления.
        /// </summary>
        private const float FORK_CENTER_EPSILON = 0.001f;

        /// <summary>
        /// Представляет минимальное количество точек в разделении пространства.
        /// </summary>
        private const int MIN_DIVISION_VERTICES = 16;

        /// <summary>
        /// Представляет максимальный уровень разделения пространства.
        /// </summary>
        private const int MAX_DIVISION_LEVEL = 16;

        /// <summary>
        /// Представляет начальный лмит ремени.
        /// </summary>
        private const int INITIAL_TIME_LIMIT = 3 * 1000;

        /// <summary>
        /// Представляет таймер.
        /// </summary>
        private static Timer m_Timer = null;

        /// <summary>
        /// Представляет признак превышения лимита времени.
        /// </summary>
        private static bool m_isTimeLimit = false;
        
        /// <summary>
        /// Представляет массив вершин.
        /// </summary>
        private static Vertex[] m_Vertices;

        /// <summary>
        /// Представляет массив ребер.
        /// </summary>
        private static Edge[] m_Edges;

        /// <summary>
        /// Представляет массив треугольников.
        /// </summary>
        private static Triangle[] m_Triangles;

        /// <summary>
        /// Представляет массив разделений.
        /// </summary>
        private static Division[] m_Divisions;
        
        /// <summary>
        /// Представляет массив точек текущей полосы.
        /// </summary>
        private static PointF[] m_Points = null;

        /// <summary>
        /// Представляет текущее количество вершин.
        /// </summary>
        private static int m_VerticesCount;

        /// <summary>
        /// Представляет текущее количество ребер.
        /// </summary>
        private static int m_EdgesCount;

        /// <summary>
        /// Представляет текущее количество треугольников.
        /// </summary>
        private static int m_TrianglesCount;

        /// <summary>
        /// Представляет текущее количество разделений.
        /// </summary>
        private static int m_DivisionsCount;

        /// <summary>
        /// Представляет текущее количество точек текущей полосы.
        /// </summary>
        private static int m_PointsCount = 0;

        /// <summary>
        /// Представляет текущий лимит времени.
        /// </summary>
        private static int m_TimeLimit = INITIAL_TIME_LIMIT;

        /// <summary>
        /// Представляет мьютекс для обеспечения потокобезопасности.
        /// </summary>
        private static Mutex m_Mutex = null;

        /// <summary>
        /// Представляет левую границу.
        /// </summary>
        private static float m_LeftBorder;

        /// <summary>
        /// Представляет верхнюю границу.
        /// </summary>
        private static float m_TopBorder;

        /// <summary>
        /// Представляет правую границу.
        /// </summary>
        private static float m_RightBorder;

        /// <summary>
        /// Представляет нижнюю границу.
        /// </summary>
        private static float m_BottomBorder;
        

        /// <summary>
        /// Инициализирует одни экземпляры при загрузке класса.
        /// </summary>
        static Triangulator()
        {
            // Allocates the shared working buffers once with their initial capacities. Every later
            // run reuses them: each grows by doubling when its count reaches its length, and Flush
            // shrinks any grown buffer back. The single Mutex created here is the lock that every
            // public entry point, including Flush, takes before touching these static arrays and
            // counters.
            m_Vertices = new Vertex[VERTICES_INITIAL_CAPACITY];
            m_Edges = new Edge[EDGES_INITIAL_CAPACITY];
            m_Triangles = new Triangle[TRIANGLES_INITIAL_CAPACITY];
            m_Divisions = new Division[DIVISIONS_INITIAL_CAPACITY];
            m_Points = new PointF[POINTS_INITIAL_CAPACITY];
            m_Mutex = new Mutex();
        }
        

        /// <summary>
        /// Инициализирует новый экземпляр класса :class_name:`Triangulator` c заданными настройками.
        /// </summary>
        private Triangulator()
        {
        }


        /// <summary>
        /// Выполняет полную триангуляцию заданного объекта.
        /// </summary>
        /// <param name="polygon">Объект для триангуляции.</param>
        /// <returns>Треугольники, образованные в процессе триангуляции.</returns>
        public static PointF[,] BuildTriangulation(Primitive polygon)
        {
            // Only polygons are accepted. The check runs before the mutex is taken, so throwing
            // here leaves no lock held and no timer running.
            if (polygon.GeometryType != GeometryType.Polygon) throw new ArgumentException("Параметр polygon.Type должен быть равен PrimitiveTypeEnum.Polygon", "polygon");

            // The finally block disposes the timer and releases the mutex on every exit path,
            // including the time-limit exception thrown from deep inside any stage and the
            // exceptions thrown by OptimizeAdjacentTriangles or BuildTrianglesArray when the
            // structure is inconsistent.
            try
            {
                // All stages read and write the static arrays and counters, so callers on
                // different threads are serialized here. The mutex is held until the result array
                // has been fully built and returned.
                m_Mutex.WaitOne();

                // Arms the one-shot timer and clears the timeout flag. It must come before the
                // first stage because every loop below polls that flag and throws once it is set.
                BeginTimer();

                // Resets the vertex, edge and triangle counts to zero. The arrays keep their old
                // contents and capacity, and each slot is overwritten before it is read again.
                Init();

                // Each contour is appended to m_Vertices as its own closed ring of Prev/Next
                // links. Rings with fewer than three points are skipped, so a polygon made only of
                // such rings yields no vertices.
                BeginContours();
                for (int i = 0; i < polygon.Count; i++)
                {
                    // The timeout flag is also checked between contours, so a polygon with very
                    // many rings can be stopped before the quadtree is built.
                    if (m_isTimeLimit) ThrowTimeLimitException();
                    AddContour(polygon[i].Points);
                }
                EndContours();

                // The polygon extent bounds the root cell of the quadtree that
                // FindVertexInTriangle later searches. BuildDivisionsTree widens the shorter side
                // so that cell is square.
                ExtentF rect = polygon.Extent;
                BuildDivisionsTree(rect.XMin, rect.YMin, rect.XMax, rect.YMax);

                // Triangulate splits the rings into strips of paired vertices, with explicit
                // triangles where three strips meet. The two optimizer passes that follow only
                // move vertices and rewire links inside that structure, so they need it to exist
                // first.
                Triangulate();

                OptimizeTriangulation();

                OptimizeDeadlocks();

                // Strips are still chains of vertices rather than triangles at this point.
                // BuildTrianglesArray emits the explicit junction triangles first and then cuts
                // every strip into a zig-zag of triangles; its final count check throws if its two
                // passes disagree.
                return BuildTrianglesArray();
            }
            finally
            {
                // The timer is disposed and m_Timer set to null before the mutex is released, so
                // the next caller's BeginTimer never finds this run's timer still assigned.
                EndTimer();

                m_Mutex.ReleaseMutex();
            }
        }
        

        /// <summary>
        /// Выполняет построение срединных линий для заданного объекта.
        /// </summary>
        /// <param name="polygon">Объект для построения срединных линий.</param>
        /// <returns>Ломаные срединных линий.</returns>
        public static Primitive BuildMedians(Primitive polygon)
        {
            // Same polygon check as BuildTriangulation, thrown before any lock or timer exists.
            if (polygon.GeometryType != GeometryType.Polygon) throw new ArgumentException("Параметр polygon.Type должен быть равен PrimitiveTypeEnum.Polygon", "polygon");

            try
            {
                m_Mutex.WaitOne();

                BeginTimer();

                Init();

                BeginContours();
                for (int i = 0; i < polygon.Count; i++)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();
                    AddContour(polygon[i].Points);
                }
                EndContours();

                ExtentF rect = polygon.Extent;
                BuildDivisionsTree(rect.XMin, rect.YMin, rect.XMax, rect.YMax);

                Triangulate();

                OptimizeTriangulation();

                OptimizeDeadlocks();

                // BuildForks turns every remaining triangle into a cycle of three Fork edges
                // linked through Edge.Adjacent and then drops all triangles, merging cycles that
                // touch across an empty strip. BuildMediansPrimitive relies on those Fork types to
                // add junction centres to the ends of the polylines.
                BuildForks();

                // One polyline part is produced per surviving strip, so a polygon split into
                // several strips returns several parts inside a single Polyline primitive.
                return BuildMediansPrimitive();
            }
            finally
            {
                EndTimer();

                m_Mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Выполняет построение линий размещения подписей для заданного объекта.
        /// </summary>
        /// <param name="medianLines">Ломаные срединных линий.</param>
        /// <param name="borderLines">Ломаные линий границ.</param>
        /// <param name="polygon">Объект для построения линий размещения подписей.</param>
        /// <param name="isBuildMedianLines">Значение, указывающее на необходимость построения срединных линий.</param>
        /// <param name="isBuildBorderLines">Значение, указывающее на необходимость построения линий границ.</param>
        /// <param name="minLength">Минимальная длина линий, меньше которой линии будут пропущены.</param>
        /// <param name="minWidth">Минимальная ширина срединных линий, меньше которой линии будут пропущены.</param>
        /// <param name="borderRectangle">Прямоугольник, указывающий на границные линии объекта.</param>
        public static void BuildLabelLines(out Primitive medianLines, out Primitive borderLines, Primitive polygon, bool isBuildMedianLines, bool isBuildBorderLines, float minLength, float minWidth, RectangleF borderRectangle)
        {
            // Same polygon check, again before the lock is taken.
            if (polygon.GeometryType != GeometryType.Polygon) throw new ArgumentException("Параметр polygon.Type должен быть равен PrimitiveTypeEnum.Polygon", "polygon");

            // Both outputs are assigned before any early return, as C# requires for out
            // parameters. They stay null when nothing is requested or when no connected group of
            // strips is found.
            medianLines = null;
            borderLines = null;
            // Nothing to build: returns before locking the mutex or starting the timer.
            if (!isBuildMedianLines && !isBuildBorderLines) return;

            try
            {
                m_Mutex.WaitOne();

                BeginTimer();

                // The border rectangle must be stored before the contours are loaded, because
                // AddContourWithBorders compares every point with these four values by exact float
                // equality. FindBestEndEdge later reuses them to decide which side of the
                // rectangle a border end lies on.
                m_LeftBorder = borderRectangle.Left;
                m_TopBorder = borderRectangle.Top;
                m_RightBorder = borderRectangle.Right;
                m_BottomBorder = borderRectangle.Bottom;

                Init();

                BeginContours();
                for (int i = 0; i < polygon.Count; i++)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();
                    // Unlike AddContour, this variant also creates Border edges for contour sides
                    // that run along one side of the rectangle; Triangulate pushes those edges
                    // onto its stack and starts sweeping from them.
                    AddContourWithBorders(polygon[i].Points);
                }
                EndContours();

                ExtentF rect = polygon.Extent;
                BuildDivisionsTree(rect.XMin, rect.YMin, rect.XMax, rect.YMax);

                Triangulate();

                OptimizeTriangulation();

                OptimizeDeadlocks();

                // InitWeights fills SegmentWidth and SegmentArea on both ends of every strip and
                // Area on every triangle. FindMainComponent sums those areas, and the median and
                // border builders rank candidates by them, so this call must come before them.
                InitWeights();

                // The result is the head of a list threaded through Edge.Next that holds every
                // edge of the connected group with the largest accumulated area. NIL means no
                // group had positive area.
                int mainComponent = FindMainComponent();
                // Returning here still runs the finally block, and both outputs remain null.
                if (mainComponent == NIL) return;

                // When both are requested, the median pass runs first. It collapses the triangles
                // along its chosen path into Separator edges, and BuildBorderLines walks across
                // Separator edges, so the border result depends on whether medians were built in
                // the same call.
                if (isBuildMedianLines) medianLines = BuildMedianLines(mainComponent, minLength, minWidth);

                if (isBuildBorderLines) borderLines = BuildBorderLines(mainComponent, minLength);
            }
            finally
            {
                EndTimer();

                m_Mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Выполняет полную очистку всех закешированных областей памяти.
        /// </summary>
        public static void Flush()
        {
            try
            {
                // Flush takes the same mutex, so it cannot replace arrays while another thread is
                // in the middle of a run.
                m_Mutex.WaitOne();

                // Each buffer is replaced only if it has grown, releasing memory kept from a large
                // polygon. Counts are not touched, since every entry point resets them before use.
                if (m_Vertices.Length != VERTICES_INITIAL_CAPACITY) m_Vertices = new Vertex[VERTICES_INITIAL_CAPACITY];

                if (m_Edges.Length != EDGES_INITIAL_CAPACITY) m_Edges = new Edge[EDGES_INITIAL_CAPACITY];

                if (m_Triangles.Length != TRIANGLES_INITIAL_CAPACITY) m_Triangles = new Triangle[TRIANGLES_INITIAL_CAPACITY];

                if (m_Points.Length != POINTS_INITIAL_CAPACITY) m_Points = new PointF[POINTS_INITIAL_CAPACITY];

                // The shared path stack and the median parts list are shrunk the same way.
                Stack.Flush();
                MedianPartsList.Flush();
            }
            finally
            {
                m_Mutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Возвращает определитель Det для заданных точек A, B и C как метод.
        /// </summary>
        /// <param name="AX">X-Координата точки A.</param>
        /// <param name="AY">Y-Координата точки A.</param>
        /// <param name="BX">X-Координата точки B.</param>
        /// <param name="BY">Y-Координата точки B.</param>
        /// <param name="CX">X-Координата точки C.</param>
        /// <param name="CY">Y-Координата точки C.</param>
        /// <returns>Определитель Det для заданных точек A, B и C.</returns>
        private static double Det(float AX, float AY, float BX, float BY, float CX, float CY)
        {
            // Cross product of A→B and B→C, computed in float and widened to double. It is
            // positive when C lies to the left of the direction A→B with the y axis pointing up,
            // negative to the right, and zero when the three points are collinear. Example:
            // A(0,0), B(1,0), C(1,1) gives 1·1 − 0·0 = 1. Every orientation test in this file uses
            // this sign convention.
            return (BX - AX) * (CY - BY) - (BY - AY) * (CX - BX);
        }


        /// <summary>
        /// Возвращает определитель Det для заданных точек с индексами A, B и C.
        /// </summary>
        /// <param name="A">Индекс точки A.</param>
        /// <param name="B">Индекс точки B.</param>
        /// <param name="C">Индекс точки C.</param>
        /// <returns>Определитель Det для заданных точек A, B и C.</returns>
        private static double Det(int A, int B, int C)
        {
            // Index overload for vertices already stored in m_Vertices; it evaluates the same
            // expression as the coordinate overload.
            float AX = m_Vertices[A].X, AY = m_Vertices[A].Y;
            float BX = m_Vertices[B].X, BY = m_Vertices[B].Y;
            float CX = m_Vertices[C].X, CY = m_Vertices[C].Y;

            return (BX - AX) * (CY - BY) - (BY - AY) * (CX - BX);
        }


        /// <summary>
        /// Вычисляет квадрат длины вектора по заданным координатам.
        /// </summary>
        /// <param name="dx">X-Координата вектора.</param>
        /// <param name="dy">Y-Координата вектора.</param>
        /// <returns>Квадрат длины вектора.</returns>
        private static double GetSqrLength(float dx, float dy)
        {
            // Squared length, used wherever only comparisons are needed so no square root is
            // taken; for example (3,4) gives 25.
            return dx * dx + dy * dy;
        }


        /// <summary>
        /// Вычисляет длину вектора по заданным координатам.
        /// </summary>
        /// <param name="dx">X-Координата вектора.</param>
        /// <param name="dy">Y-Координата вектора.</param>
        /// <returns>Длина вектора.</returns>
        private static float GetLength(float dx, float dy)
        {
            // True length, needed where lengths are summed or divided, such as strip widths,
            // border lengths and fork distances; (3,4) gives 5.
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }
        

        /// <summary>
        /// Выполняет начальную инициализацию.
        /// </summary>
        private static void Init()
        {
            // Only counts are reset here; m_DivisionsCount is reset by BuildDivisionsTree and
            // m_PointsCount by BeginPart.
            m_VerticesCount = 0;
            m_EdgesCount = 0;
            m_TrianglesCount = 0;
        }


        /// <summary>
        /// Подготавливает к началу добавления контуров.
        /// </summary>
        private static void BeginContours()
        {
            // Starts contour loading from index zero so the new rings occupy the front of
            // m_Vertices, where the convex-vertex scan in Triangulate begins.
            m_VerticesCount = 0;
        }
        

        /// <summary>
        /// Подготавливает к завершению добавления контуров.
        /// </summary>
        private static void EndContours()
        {
        }


        /// <summary>
        /// Добавляет заданный контур.
        /// </summary>
        /// <param name="contour">Контур для добавления.</param>
        private static void AddContour(PointF[] contour)
        {
            int contourLength = contour.Length;

            // Fewer than three points cannot form a ring, so such a contour adds nothing and
            // leaves the vertex count unchanged.
            if (contourLength < 3) return;

            // Doubles the array until the whole contour fits, so the loop below writes without
            // further checks. Example: capacity 1024 with 1000 vertices stored and a 100-point
            // contour grows once to 2048. The copy keeps only the vertices already counted.
            while (m_Vertices.Length < m_VerticesCount + contourLength)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                Vertex[] oldVertices = m_Vertices;
                m_Vertices = new Vertex[m_Vertices.Length * 2];
                Array.Copy(oldVertices, m_Vertices, m_VerticesCount);
            }

            // Index of the first vertex of this ring, needed to close the ring after the loop.
            int contourStart = m_VerticesCount;
            for (int i = 0; i < contourLength; i++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                float itemX = contour[i].X;
                float itemY = contour[i].Y;
                int vertex = m_VerticesCount++;
                // Each vertex starts active with Next and Prev pointing at its array neighbours,
                // no outgoing edge and an UNDEFINED opposite. The first vertex's Prev and the last
                // vertex's Next point outside the ring until the two assignments after the loop
                // set them.
                m_Vertices[vertex] = new Vertex(itemX, itemY, vertex + 1, vertex - 1, NIL, UNDEFINED, true);
            }

            int contourEnd = m_VerticesCount - 1;
            // Closing the ring: the first and last vertices become neighbours, so following Next
            // from any vertex of this contour returns to it after contourLength steps.
            m_Vertices[contourStart].Prev = contourEnd;
            m_Vertices[contourEnd].Next = contourStart;
        }


        /// <summary>
        /// Добавляет заданный контур с добавлением граничных ребер.
        /// </summary>
        /// <param name="contour">Контур для добавления.</param>
        private static void AddContourWithBorders(PointF[] contour)
        {
            int contourLength = contour.Length;

            // Same rule as AddContour: fewer than three points add nothing.
            if (contourLength < 3) return;
            
            while (m_Vertices.Length < m_VerticesCount + contourLength)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                Vertex[] oldVertices = m_Vertices;
                m_Vertices = new Vertex[m_Vertices.Length * 2];
                Array.Copy(oldVertices, m_Vertices, m_VerticesCount);
            }

            // The first point is remembered so the closing side, from the last point back to it,
            // can be tested against the border after the loop.
            float firstX = contour[0].X, firstY = contour[0].Y;
            float prevX = firstX, prevY = firstY;

            int contourStart = m_VerticesCount;
            int vertex = m_VerticesCount++;
            // The first vertex gets Prev NIL for now; the ring is closed after the loop exactly as
            // in AddContour.
            m_Vertices[vertex] = new Vertex(firstX, firstY, vertex + 1, NIL, NIL, UNDEFINED, true);

            int prev = contourStart;
            for (int i = 1; i < contourLength; i++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                float itemX = contour[i].X;
                float itemY = contour[i].Y;
                vertex = m_VerticesCount++;
                m_Vertices[vertex] = new Vertex(itemX, itemY, vertex + 1, vertex - 1, NIL, UNDEFINED, true);

                // Pre-test: the point lies on at least one of the four rectangle lines. The
                // comparison is exact, so only coordinates that equal the border values bit for
                // bit qualify.
                if (itemX == m_LeftBorder || itemX == m_RightBorder || itemY == m_TopBorder || itemY == m_BottomBorder)
                {
                    // The side from the previous point to this one becomes a Border edge only when
                    // both endpoints lie on the same rectangle line. For a left border at x = 0,
                    // the side (0,5)→(0,9) qualifies, while (0,5)→(3,9) does not even though its
                    // start touches the border.
                    if (((itemX == m_LeftBorder && prevX == m_LeftBorder) || (itemY == m_TopBorder && prevY == m_TopBorder) || (itemX == m_RightBorder && prevX == m_RightBorder) || (itemY == m_BottomBorder && prevY == m_BottomBorder)))
                    {
                        // AddEdge relinks prev→vertex, which leaves the ring unchanged because the
                        // two are already neighbours; the effect is a new Border edge recorded on
                        // prev through Vertex.Edge. Adjacent is NIL because no triangle exists
                        // yet.
                        AddEdge(prev, vertex, NIL, EdgeTypes.Border);
                    }
                }

                // The current point's coordinates are carried forward so the next side can be
                // tested without reading the array again.
                prevX = itemX;
                prevY = itemY;
                prev = vertex;
            }

            // The ring is closed the same way as in AddContour.
            int contourEnd = m_VerticesCount - 1;
            m_Vertices[contourStart].Prev = contourEnd;
            m_Vertices[contourEnd].Next = contourStart;

            // Same rule for the closing side from the last point back to the first; at this point
            // prevX and prevY hold the last point.
            if ((firstX == m_LeftBorder && prevX == m_LeftBorder) || (firstY == m_TopBorder && prevY == m_TopBorder) || (firstX == m_RightBorder && prevX == m_RightBorder) || (firstY == m_BottomBorder && prevY == m_BottomBorder)) AddEdge(prev, contourStart, NIL, EdgeTypes.Border);
        }


        /// <summary>
        /// Строит дерево разделения пространства, вызывается рекурсивно.
        /// </summary>
        /// <param name="verticesListHead">голова списка вершин.</param>
        /// <param name="minX">минимальная X-координата.</param>
        /// <param name="minY">минимальная Y-координата.</param>
        /// <param name="maxX">максимальная X-координата.</param>
        /// <param name="maxY">максимальная Y-координата.</param>
        /// <param name="level">уровень текущего разделения.</param>
        /// <returns>Новый индекс разделения.</returns>
        private static int BuildDivision(int verticesListHead, float minX, float minY, float maxX, float maxY, int level)
        {
            // The cell is split at its midpoint into four equal quadrants.
            float divX = (minX + maxX) * 0.5f;
            float divY = (minY + maxY) * 0.5f;

            int topLeftListHead = NIL;
            int topRightListHead = NIL;
            int bottomLeftListHead = NIL;
            int bottomRightListHead = NIL;

            int topLeftCount = 0;
            int topRightCount = 0;
            int bottomLeftCount = 0;
            int bottomRightCount = 0;
            
            // Walks the singly linked list threaded through IndexNext and pushes each vertex onto
            // the head of its quadrant's list, reusing the same field, so no memory is allocated
            // and each quadrant list comes out in reverse order. nextVertex is read first because
            // the push overwrites IndexNext.
            for (int vertex = verticesListHead, nextVertex; vertex != NIL; vertex = nextVertex)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                nextVertex = m_Vertices[vertex].IndexNext;

                // Points with Y below the split go to the top quadrants and points with X below it
                // to the left ones; a point exactly on a split line goes to the bottom or right
                // side. FindVertexInTriangle uses the same convention when deciding which
                // quadrants to visit.
                if (m_Vertices[vertex].Y < divY)
                {
                    if (m_Vertices[vertex].X < divX)
                    {
                        m_Vertices[vertex].IndexNext = topLeftListHead;
                        topLeftListHead = vertex;
                        topLeftCount++;
                    }
                    else
                    {
                        m_Vertices[vertex].IndexNext = topRightListHead;
                        topRightListHead = vertex;
                        topRightCount++;
                    }
                }
                else
                {
                    if (m_Vertices[vertex].X < divX)
                    {
                        m_Vertices[vertex].IndexNext = bottomLeftListHead;
                        bottomLeftListHead = vertex;
                        bottomLeftCount++;
                    }
                    else
                    {
                        m_Vertices[vertex].IndexNext = bottomRightListHead;
                        bottomRightListHead = vertex;
                        bottomRightCount++;
                    }
                }
            }

            // Room for this node is ensured before its index is reserved. Children are created
            // later by the recursive calls and therefore get larger indices than their parent.
            if (m_Divisions.Length <= m_DivisionsCount)
            {
                Division[] oldDivisions = m_Divisions;
                m_Divisions = new Division[m_Divisions.Length * 2];
                Array.Copy(oldDivisions, m_Divisions, m_DivisionsCount);
            }

            int division = m_DivisionsCount++;
            // A new node starts with all four children NIL and no flags set.
            m_Divisions[division] = new Division(divX, divY);

            // At depth MAX_DIVISION_LEVEL (16) all four lists become leaves whatever their size,
            // which bounds the recursion even when many vertices share one position and could
            // never be separated by further splitting.
            if (level >= MAX_DIVISION_LEVEL)
            {
                m_Divisions[division].TopLeft = topLeftListHead;
                m_Divisions[division].TopRight = topRightListHead;
                m_Divisions[division].BottomLeft = bottomLeftListHead;
                m_Divisions[division].BottomRight = bottomRightListHead;
            }
            else
            {
                // A quadrant with at most MIN_DIVISION_VERTICES (16) vertices stays a plain vertex
                // list; a larger one becomes a child division, and its flag bit records that the
                // stored number is a division index rather than a vertex-list head. Example: 40
                // vertices in the top-left quadrant set TopLeftIsDivision and recurse on the cell
                // (minX, minY)–(divX, divY).
                if (topLeftCount <= MIN_DIVISION_VERTICES)
                {
                    m_Divisions[division].TopLeft = topLeftListHead;
                }
                else
                {
                    m_Divisions[division].Flags |= DivisionFlags.TopLeftIsDivision;
                    m_Divisions[division].TopLeft = BuildDivision(topLeftListHead, minX, minY, divX, divY, level + 1);
                }

                if (topRightCount <= MIN_DIVISION_VERTICES)
                {
                    m_Divisions[division].TopRight = topRightListHead;
                }
                else
                {
                    m_Divisions[division].Flags |= DivisionFlags.TopRightIsDivision;
                    m_Divisions[division].TopRight = BuildDivision(topRightListHead, divX, minY, maxX, divY, level + 1);
                }

                if (bottomLeftCount <= MIN_DIVISION_VERTICES)
                {
                    m_Divisions[division].BottomLeft = bottomLeftListHead;
                }
                else
                {
                    m_Divisions[division].Flags |= DivisionFlags.BottomLeftIsDivision;
                    m_Divisions[division].BottomLeft = BuildDivision(bottomLeftListHead, minX, divY, divX, maxY, level + 1);
                }

                if (bottomRightCount <= MIN_DIVISION_VERTICES)
                {
                    m_Divisions[division].BottomRight = bottomRightListHead;
                }
                else
                {
                    m_Divisions[division].Flags |= DivisionFlags.BottomRightIsDivision;
                    m_Divisions[division].BottomRight = BuildDivision(bottomRightListHead, divX, divY, maxX, maxY, level + 1);
                }
            }

            // The caller stores this index as a child. The root call's result is discarded because
            // the root always receives index 0.
            return division;
        }


        /// <summary>
        /// Строит дерево разделения пространства.
        /// </summary>
        /// <param name="minX">Минимальная X-координата.</param>
        /// <param name="minY">Минимальная Y-координата.</param>
        /// <param name="maxX">Максимальная X-координата.</param>
        /// <param name="maxY">Максимальная Y-координата.</param>
        private static void BuildDivisionsTree(float minX, float minY, float maxX, float maxY)
        {
            // Discards the previous tree; the root built below gets index 0, which
            // FindVertexInTriangle starts from.
            m_DivisionsCount = 0;

            int verticesListHead = NIL;

            // Threads every vertex onto one list in index order through IndexNext, 0→1→…→n−1, as
            // input for the recursive split.
            m_Vertices[m_VerticesCount - 1].IndexNext = NIL;
            for (int vertex = m_VerticesCount - 2; vertex >= 0; vertex--)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();
                m_Vertices[vertex].IndexNext = vertex + 1;
            }
            // With no vertices the list head stays NIL.
            if (m_VerticesCount != 0) verticesListHead = 0;

            // Stretches the shorter side so the root cell is square, which keeps every quadrant
            // square at every level. For an extent 10 wide and 4 tall, maxY becomes minY + 10.
            if (maxX - minX > maxY - minY)
            {
                maxY = minY + maxX - minX;
            }
            else
            {
                maxX = minX + maxY - minY;
            }

            BuildDivision(verticesListHead, minX, minY, maxX, maxY, 0);
        }


        /// <summary>
        /// Создает вершину по заданному индексу вершины.
        /// </summary>
        /// <param name="vertex">Индекс вершины.</param>
        /// <param name="isActive">Флаг активности новой создаваемой вершины.</param>
        /// <returns>Индекс новой точки.</returns>
        private static int SplitVertex(int vertex, bool isActive)
        {
            // Exactly one vertex is added, so a single doubling is enough.
            if (m_VerticesCount >= m_Vertices.Length)
            {
                Vertex[] oldVertices = m_Vertices;
                m_Vertices = new Vertex[m_Vertices.Length * 2];
                Array.Copy(oldVertices, m_Vertices, m_VerticesCount);
            }

            // The copy sits at the same coordinates, inherits the original's Opposite, and takes
            // over the incoming link from prev; it has no successor yet (Next NIL) and no edge.
            int prev = m_Vertices[vertex].Prev;
            int newVertex = m_VerticesCount++;
            m_Vertices[newVertex] = new Vertex(m_Vertices[vertex].X, m_Vertices[vertex].Y, NIL, prev, NIL, m_Vertices[vertex].Opposite, isActive);
            // The copy is inserted into the quadtree list right after the original, so spatial
            // searches find it in the same leaf without rebuilding the tree.
            m_Vertices[newVertex].IndexNext = m_Vertices[vertex].IndexNext;

            m_Vertices[vertex].IndexNext = newVertex;
            // The ring is cut at the vertex: prev now leads to the copy, and the original keeps
            // only its outgoing Next link with Prev NIL. Callers then join the loose ends to other
            // vertices with ConnectVertices or AddEdge.
            if (prev != NIL) m_Vertices[prev].Next = newVertex;
            m_Vertices[vertex].Prev = NIL;

            return newVertex;
        }


        /// <summary>
        /// Соединяет заданные вершины.
        /// </summary>
        /// <param name="start">Начальная вершина.</param>
        /// <param name="end">Конечная вершина.</param>
        private static void ConnectVertices(int start, int end)
        {
            // Makes end the successor of start. The former successor of start and the former
            // predecessor of end lose their links toward them (set to NIL), so no third vertex is
            // left pointing into the new link. Example: with start→X and Y→end before the call,
            // afterwards start→end, X.Prev is NIL and Y.Next is NIL.
            int startNext = m_Vertices[start].Next;
            int endPrev = m_Vertices[end].Prev;
            if (startNext != NIL) m_Vertices[startNext].Prev = NIL;
            if (endPrev != NIL) m_Vertices[endPrev].Next = NIL;
            m_Vertices[start].Next = end;
            m_Vertices[end].Prev = start;
        }


        /// <summary>
        /// Очищает массив ребер.
        /// </summary>
        private static void ClearEdges()
        {
            m_EdgesCount = 0;
        }
        

        /// <summary>
        /// Добавляет ребро, начало которого лежит в заданной вершине, а конец - в последующей вершине.
        /// </summary>
        /// <param name="A">Вершина-начало ребра.</param>
        /// <param name="B">Вершина-конец ребра.</param>
        /// <param name="adjacent">Соседний треугольник.</param>
        /// <param name="edgeType">Тип ребра.</param>
        private static int AddEdge(int A, int B, int adjacent, EdgeTypes edgeType)
        {
            // Grows the edge array by doubling when full; the new edge always takes the next free
            // index.
            if (m_EdgesCount >= m_Edges.Length)
            {
                Edge[] oldEdges = m_Edges;
                m_Edges = new Edge[m_Edges.Length * 2];
                Array.Copy(oldEdges, m_Edges, m_EdgesCount);
            }

            // An edge is the link A→B in the vertex ring. Only its start A is stored; its end is
            // read back as m_Vertices[A].Next wherever it is needed.
            ConnectVertices(A, B);

            // Init sets OppositeEdge to NIL and zeroes width and area, but leaves Next and
            // BorderLineLength from any earlier use of the slot. The adjacent argument is a
            // triangle index for most edges, while Unclosed edges store a vertex index and Corc
            // edges an edge index in the same field.
            m_Edges[m_EdgesCount].Init(A, adjacent, edgeType);
            // The start vertex records its outgoing edge. Many steps below test Vertex.Edge
            // against NIL to tell plain contour vertices from vertices that begin an edge.
            m_Vertices[A].Edge = m_EdgesCount;

            return m_EdgesCount++;
        }


        /// <summary>
        /// Удаляет заданное ребро.
        /// </summary>
        /// <param name="edge">Индекс ребра.</param>
        private static void RemoveEdge(int edge)
        {
            // Removal only marks the edge and clears the start vertex's link to it. The slot is
            // never reused, the ring links stay as they are, and later passes skip edges whose
            // type is Removed. A and OppositeEdge remain readable, which several callers rely on
            // right after the call.
            m_Edges[edge].EdgeType = EdgeTypes.Removed;
            m_Vertices[m_Edges[edge].A].Edge = NIL;
        }


        /// <summary>
        /// Изменяет заданное ребро.
        /// </summary>
        /// <param name="edge">Индекс ребра.</param>
        /// <param name="A">Вершина-начало ребра.</param>
        /// <param name="B">Вершина-конец ребра.</param>
        /// <param name="adjacent">Смежный треугольник.</param>
        /// <param name="edgeType">Тип ребра.</param>
        private static int ChangeEdge(int edge, int A, int B, int adjacent, EdgeTypes edgeType)
        {
            // Reuses an existing edge slot for a new link A→B, resetting its fields as AddEdge
            // does. The previous start vertex keeps its Edge value, so the caller runs RemoveEdge
            // first to clear it.
            ConnectVertices(A, B);
            m_Edges[edge].Init(A, adjacent, edgeType);
            m_Vertices[A].Edge = edge;
            return edge;
        }


        /// <summary>
        /// Изменяет тип заданного ребра.
        /// </summary>
        /// <param name="edge">Индекс ребра.</param>
        /// <param name="adjacent">Соседний треугольник.</param>
        /// <param name="edgeType">Ребро.</param>
        private static int ChangeEdgeType(int edge, int adjacent, EdgeTypes edgeType)
        {
            // Retypes an edge in place without touching the ring or its pairing; used to turn a
            // pending Unclosed edge into a triangle side and a triangle side into a Separator.
            m_Edges[edge].Adjacent = adjacent;
            m_Edges[edge].EdgeType = edgeType;
            return edge;
        }


        /// <summary>
        /// Ищет вершину, лежащую в заданном треугольнике и имеющую наибольший угол относительно заданных вершин.
        /// </summary>
        /// <param name="A">Первая вершина треугольника.</param>
        /// <param name="B">Вторая вершина треугольника.</param>
        /// <param name="C">Третья вершина треугольника.</param>
        /// <returns>Найденная вершина.</returns>
        private static int FindVertexInTriangle(int A, int B, int C)
        {
            float AX = m_Vertices[A].X;
            float AY = m_Vertices[A].Y;

            float BX = m_Vertices[B].X;
            float BY = m_Vertices[B].Y;

            float CX = m_Vertices[C].X;
            float CY = m_Vertices[C].Y;

            // Looks for a vertex that blocks the triangle A, B, C, where A→B is the current front
            // and C the candidate apex. (dx, dy) holds the current best apex, starting at C; the
            // result is that apex, or NIL when nothing blocks.
            int newVertex = C;
            float dx = CX;
            float dy = CY;

            // Bounding box of the triangle, used to prune quadtree cells. The else-if is enough
            // because min never exceeds max.
            float minX = AX, minY = AY, maxX = AX, maxY = AY;

            if (BX < minX)
                minX = BX;
            else if (BX > maxX)
                maxX = BX;
            if (BY < minY)
                minY = BY;
            else if (BY > maxY)
                maxY = BY;

            if (CX < minX)
                minX = CX;
            else if (CX > maxX)
                maxX = CX;
            if (CY < minY)
                minY = CY;
            else if (CY > maxY)
                maxY = CY;

            // Depth-first search over the quadtree from the root, index 0. DivisionStack holds
            // both division indices and vertex-list heads, telling them apart by sign.
            DivisionStack.Clear();
            DivisionStack.Push(0, true);

            while (!DivisionStack.IsEmpty)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                int divisionOrVertex;
                if (DivisionStack.Pop(out divisionOrVertex))
                {
                    float divX = m_Divisions[divisionOrVertex].X;
                    float divY = m_Divisions[divisionOrVertex].Y;

                    // A quadrant is visited only if it can overlap the box. Top quadrants hold Y
                    // below the split, so they are reachable when minY <= divY, and bottom ones
                    // when maxY >= divY; equality visits both sides, matching the split rule in
                    // BuildDivision.
                    if (minY <= divY)
                    {
                        if (minX <= divX) DivisionStack.Push(m_Divisions[divisionOrVertex].TopLeft, (m_Divisions[divisionOrVertex].Flags & DivisionFlags.TopLeftIsDivision) != 0);
                        if (maxX >= divX) DivisionStack.Push(m_Divisions[divisionOrVertex].TopRight, (m_Divisions[divisionOrVertex].Flags & DivisionFlags.TopRightIsDivision) != 0);
                    }
                    if (maxY >= divY)
                    {
                        if (minX <= divX) DivisionStack.Push(m_Divisions[divisionOrVertex].BottomLeft, (m_Divisions[divisionOrVertex].Flags & DivisionFlags.BottomLeftIsDivision) != 0);
                        if (maxX >= divX) DivisionStack.Push(m_Divisions[divisionOrVertex].BottomRight, (m_Divisions[divisionOrVertex].Flags & DivisionFlags.BottomRightIsDivision) != 0);
                    }
                }
                else
                {
                    // Leaf: walks the vertex list, which also contains clones inserted by
                    // SplitVertex after their originals.
                    for (int vertex = divisionOrVertex; vertex != NIL; vertex = m_Vertices[vertex].IndexNext)
                    {
                        if (m_isTimeLimit) ThrowTimeLimitException();

                        // Inactive vertices have already been swept over and cannot block.
                        if (!m_Vertices[vertex].IsActive) continue;

                        float vertexX = m_Vertices[vertex].X;
                        float vertexY = m_Vertices[vertex].Y;

                        // Keeps only vertices strictly left of A→B and not right of B→C or C→A,
                        // that is inside the triangle or on its two far sides; C itself is skipped
                        // since it is the starting apex.
                        if (Det(AX, AY, BX, BY, vertexX, vertexY) <= 0d) continue;
                        if (Det(BX, BY, CX, CY, vertexX, vertexY) < 0d) continue;
                        if (Det(CX, CY, AX, AY, vertexX, vertexY) < 0d) continue;
                        if (vertex == C) continue;
                        // A vertex to the right of B→best lies outside the smaller triangle A, B,
                        // best. It is still taken if one of its two contour sides, to Next or to
                        // Prev, crosses the segment from B to best, because that side would block
                        // the diagonal to best.
                        if (Det(BX, BY, dx, dy, vertexX, vertexY) < 0d)
                        {
                            int otherVertex = m_Vertices[vertex].Next;
                            float otherVertexX = m_Vertices[otherVertex].X;
                            float otherVertexY = m_Vertices[otherVertex].Y;
                            // Rejection test for one neighbour: the neighbour must lie strictly
                            // left of B→best while this vertex lies right of it, and B and best
                            // must lie on opposite sides of the line through the neighbour and
                            // this vertex. Failing any of the three means the side does not cross,
                            // so the other neighbour is tried next.
                            if (Det(BX, BY, dx, dy, otherVertexX, otherVertexY) <= 0d || Det(otherVertexX, otherVertexY, vertexX, vertexY, dx, dy) < 0d || Det(otherVertexX, otherVertexY, vertexX, vertexY, BX, BY) > 0d)
                            {
                                otherVertex = m_Vertices[vertex].Prev;
                                otherVertexX = m_Vertices[otherVertex].X;
                                otherVertexY = m_Vertices[otherVertex].Y;
                                if (Det(BX, BY, dx, dy, otherVertexX, otherVertexY) <= 0d || Det(otherVertexX, otherVertexY, vertexX, vertexY, dx, dy) < 0d || Det(otherVertexX, otherVertexY, vertexX, vertexY, BX, BY) > 0d)
                                {
                                    continue;
                                }
                            }
                        }
                        else if (Det(dx, dy, AX, AY, vertexX, vertexY) < 0d)
                        {
                            int otherVertex = m_Vertices[vertex].Next;
                            float otherVertexX = m_Vertices[otherVertex].X;
                            float otherVertexY = m_Vertices[otherVertex].Y;
                            if (Det(dx, dy, AX, AY, otherVertexX, otherVertexY) <= 0d || Det(otherVertexX, otherVertexY, vertexX, vertexY, AX, AY) < 0d || Det(otherVertexX, otherVertexY, vertexX, vertexY, dx, dy) > 0d)
                            {
                                otherVertex = m_Vertices[vertex].Prev;
                                otherVertexX = m_Vertices[otherVertex].X;
                                otherVertexY = m_Vertices[otherVertex].Y;
                                if (Det(dx, dy, AX, AY, otherVertexX, otherVertexY) <= 0d || Det(otherVertexX, otherVertexY, vertexX, vertexY, AX, AY) < 0d || Det(otherVertexX, otherVertexY, vertexX, vertexY, dx, dy) > 0d)
                                {
                                    continue;
                                }
                            }
                        }

                        // Accepted: this vertex becomes the new apex, so every later candidate is
                        // tested against the smaller triangle A, B, this vertex.
                        newVertex = vertex;
                        dx = vertexX;
                        dy = vertexY;
                    }
                }
            }

            // An unchanged apex means nothing blocks the triangle A, B, C, and NIL is returned.
            if (newVertex == C) return NIL;
            return newVertex;
        }


        /// <summary>
        /// Удаляет предыдущую вершину.
        /// </summary>
        /// <param name="prev">Индекс вершины.</param>
        /// <param name="next">Индекс следующей вершины.</param>
        /// <param name="isActive">Признак активности следующей вершины.</param>
        private static void RemovePrevVertex(int prev, int next, bool isActive)
        {
            // Drops vertex prev from the ring by linking its predecessor straight to next. prev is
            // marked removed and inactive, and next gets the requested activity. The array slot
            // stays in use, so loops by index still reach removed vertices and skip them through
            // IsActive or Edge checks.
            ConnectVertices(m_Vertices[prev].Prev, next);
            m_Vertices[prev].IsActive = false;
            m_Vertices[prev].IsRemoved = true;
            m_Vertices[next].IsActive = isActive;
        }


        /// <summary>
        /// Удаляет заданную вершину.
        /// </summary>
        /// <param name="vertex">Индекс вершины.</param>
        private static void RemoveVertex(int vertex)
        {
            // Only the flags change; unlike RemovePrevVertex the ring links are left as they are.
            m_Vertices[vertex].IsActive = false;
            m_Vertices[vertex].IsRemoved = true;
        }


        /// <summary>
        /// Попытка "поворота" домена.
        /// </summary>
        /// <param name="center">Центральная вершина домена.</param>
        /// <param name="start">Начало "поворачиваемой" части домена.</param>
        /// <param name="end">Конец "поворачиваемой" части домена.</param>
        /// <returns>Результат "поворота" домена.</returns>
        private static bool TryToTurn(int center, int start, int end)
        {
            int p = start;
            float centerX = m_Vertices[center].X;
            float centerY = m_Vertices[center].Y;
            // (dy, dx) is a normal of the chord start→end, since its dot product with end − start
            // is zero. vert is the projection of start onto that normal, measured from center,
            // plus the normal's squared length, so the band test below accepts points at most one
            // chord length beyond the chord line on the normal's side.
            float dx = m_Vertices[start].X - m_Vertices[end].X;
            float dy = m_Vertices[end].Y - m_Vertices[start].Y;
            float vert = (m_Vertices[start].X + dy - centerX) * dy + (m_Vertices[start].Y + dx - centerY) * dx;

            do
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                int n = m_Vertices[p].Next;
                // Each step p→n must turn the same way as seen from center, with Det(center, n, p)
                // negative; a zero or opposite turn means the chain folds back and the turn is
                // refused.
                if (Det(centerX, centerY, m_Vertices[n].X, m_Vertices[n].Y, m_Vertices[p].X, m_Vertices[p].Y) >= 0d) return false;
                // Band test. Example: start (0,0), end (2,0), center (1,−5): the normal is (0,2)
                // and vert = 14; n = (1,1) scores 12 and passes, n = (1,3) scores 16 and fails, so
                // the band is y ≤ 2, one chord length.
                if ((m_Vertices[n].X - centerX) * dy + (m_Vertices[n].Y - centerY) * dx > vert) return false;
                p = n;
            } while (p != end);

            // True only when every vertex after start, up to and including end, passed both tests.
            return true;
        }


        /// <summary>
        /// Создает сегмент.
        /// </summary>
        /// <param name="edgeStart">Ребро с противоположной стороны от треугольника.</param>
        /// <param name="edgeEnd">Ребро со стороны треугольника.</param>
        private static void CreateSegment(int edgeStart, int edgeEnd)
        {
            // Pairs two edges as the two ends of one strip. Walking OppositeEdge from either end
            // reaches the other, which FindMainComponent, InitWeights and the path searches rely
            // on.
            m_Edges[edgeStart].OppositeEdge = edgeEnd;
            m_Edges[edgeEnd].OppositeEdge = edgeStart;
        }


        /// <summary>
        /// Создает пустой сегмент.
        /// </summary>
        /// <param name="edgeStart">Ребро с противоположной стороны от треугольника.</param>
        /// <param name="edgeEnd">Ребро со стороны треугольника.</param>
        private static void CreateEmptySegment(int edgeStart, int edgeEnd)
        {
            CreateSegment(edgeStart, edgeEnd);
            // Also makes the two start vertices face each other through Opposite, as for a strip
            // with nothing between its two ends.
            int start = m_Edges[edgeStart].A;
            int end = m_Edges[edgeEnd].A;
            m_Vertices[start].Opposite = end;
            m_Vertices[end].Opposite = start;
        }


        /// <summary>
        /// Добавляет треугольник.
        /// </summary>
        /// <param name="edgeAB">Ребро, начинающееся в точке A и заканчивающееся в точке B.</param>
        /// <param name="edgeBC">Ребро, начинающееся в точке B и заканчивающееся в точке C.</param>
        /// <param name="edgeCA">Ребро, начинающееся в точке C и заканчивающееся в точке A.</param>
        private static void AddTriangle(int edgeAB, int edgeBC, int edgeCA)
        {
            // Grows the triangle array by doubling when full.
            if (m_TrianglesCount >= m_Triangles.Length)
            {
                Triangle[] oldTriangles = m_Triangles;
                m_Triangles = new Triangle[m_Triangles.Length * 2];
                Array.Copy(oldTriangles, m_Triangles, m_TrianglesCount);
            }

            // Each side learns its triangle through Adjacent, overwriting whatever it held before,
            // such as the vertex index stored on an Unclosed edge.
            m_Edges[edgeAB].Adjacent = m_TrianglesCount;
            m_Edges[edgeBC].Adjacent = m_TrianglesCount;
            m_Edges[edgeCA].Adjacent = m_TrianglesCount;

            m_Triangles[m_TrianglesCount].EdgeAB = edgeAB;
            m_Triangles[m_TrianglesCount].EdgeBC = edgeBC;
            m_Triangles[m_TrianglesCount].EdgeCA = edgeCA;
            // State None marks the triangle as unvisited for the later path searches in
            // BreakCycles, JoinPathSegments and FindBestEndEdge.
            m_Triangles[m_TrianglesCount].State = TriangleStates.None;

            m_TrianglesCount++;
        }


        /// <summary>
        /// Удаляет заданный треугольник.
        /// </summary>
        /// <param name="triangle">Индекс треугольника.</param>
        private static void RemoveTriangle(int triangle)
        {
            // Swap-remove: the last triangle moves into the freed slot and its three edges are
            // repointed to the new index, so triangle indices are not stable across removals.
            // Example: with 5 triangles, removing index 2 moves triangle 4 into slot 2; removing
            // index 4 only decrements the count. The removed triangle's own edges are left
            // unchanged.
            if (--m_TrianglesCount != triangle)
            {
                m_Triangles[triangle] = m_Triangles[m_TrianglesCount];
                m_Edges[m_Triangles[triangle].EdgeAB].Adjacent = triangle;
                m_Edges[m_Triangles[triangle].EdgeBC].Adjacent = triangle;
                m_Edges[m_Triangles[triangle].EdgeCA].Adjacent = triangle;
            }
        }


        /// <summary>
        /// Заменяет вершины в противолежащих треугольниках.
        /// </summary>
        /// <param name="startVertex">Номер начальной точки треугольника ребра.</param>
        /// <param name="oldVertex">Номер старой вершины.</param>
        /// <param name="newVertex">Номер новой вершины.</param>
        private static void ReplaceOppositeLink(int startVertex, int oldVertex, int newVertex)
        {
            // Walks forward from startVertex while each vertex still faces oldVertex and retargets
            // it to newVertex, stopping at the first vertex with a different Opposite. It relies
            // on the vertices facing one vertex forming a single consecutive run along Next; if
            // startVertex itself does not face oldVertex nothing changes.
            for (int vertex = startVertex; m_Vertices[vertex].Opposite == oldVertex; vertex = m_Vertices[vertex].Next)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                m_Vertices[vertex].Opposite = newVertex;
            }
        }


        /// <summary>
        /// "Поворачивает" домен влево или вправо.
        /// </summary>
        /// <param name="P">Центральная вершина домена.</param>
        /// <param name="S">Начальная вершина "поворачиваемой" части домена.</param>
        /// <param name="E">Конечная вершина "поворачиваемой" части домена.</param>
        private static void RotateDomen(int P, int S, int E)
        {
            // Sets Opposite to P for each vertex after S up to and including E, following Next; S
            // itself keeps its value, and the loop ends only when E is reached.
            int vertex = S;
            while (vertex != E)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                vertex = m_Vertices[vertex].Next;
                m_Vertices[vertex].Opposite = P;
            }
        }
        

        /// <summary>
        /// Выполняет триангуляцию добавленных контуров.
        /// </summary>
        private static void Triangulate()
        {
            // The shared stack starts with every non-removed edge, pushed from the highest index
            // down so the lowest index is popped first. In BuildLabelLines these are the Border
            // edges; in the other entry points there are none, and the sweep begins with the
            // convex-vertex scan.
            Stack.Clear();
            for (int edge = m_EdgesCount - 1; edge >= 0; edge--)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                if (m_Edges[edge].EdgeType != EdgeTypes.Removed) Stack.Push(edge);
            }

            // scanVertex persists across the outer loop, so the scan for a new starting vertex
            // resumes where it stopped and each index is examined once; vertices created later by
            // SplitVertex get higher indices and are reached too.
            int scanVertex = 0;
            m_TrianglesCount = 0;
            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // Each outer iteration sweeps one domain: A→E is the current front side and
                // edgeStart the edge lying on it, and the inner loop moves the front across the
                // domain until it closes, splits or ends.
                int edgeStart = NIL;
                int A = NIL;
                int E = NIL;
                bool isFound = false;

                // Выбираем очередное ребро из стека
                while (!Stack.IsEmpty)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    edgeStart = Stack.Pop();
                    A = m_Edges[edgeStart].A;

                    // A popped edge whose start is already inactive was swept over by an earlier
                    // domain. Only Unclosed edges, which mark a pending split, still need work;
                    // all other such edges are dropped.
                    if (!m_Vertices[A].IsActive)
                    {
                        // Если A не активна
                        if (m_Edges[edgeStart].EdgeType != EdgeTypes.Unclosed) continue;

                        // Resuming a pending split. An Unclosed edge stores in Adjacent the vertex
                        // that was the active clone of A when the split was made, not a triangle.
                        // That vertex and A are removed, their neighbours are linked across the
                        // gap, and the sweep restarts from the edge paired with the Unclosed one.
                        int edgeUnclosed = edgeStart;
                        int prev = m_Edges[edgeUnclosed].Adjacent;
                        E = m_Vertices[A].Next;
                        int next = m_Vertices[prev].Next;
                        edgeStart = m_Edges[edgeStart].OppositeEdge;

                        // Заменяем опорные связи
                        ReplaceOppositeLink(E, A, next);

                        // Заменяем опорную связь на A
                        m_Vertices[next].Opposite = m_Vertices[A].Opposite;

                        // Удаляем ребра и вершины
                        RemoveEdge(edgeUnclosed);
                        // Both removals leave the new front ends inactive, since the sweep is
                        // about to consume them.
                        RemovePrevVertex(prev, E, false);
                        RemovePrevVertex(A, next, false);

                        // The front becomes E→next, the two vertices that now bracket the closed
                        // gap.
                        A = E;
                        E = next;
                    }
                    else
                    {
                        // Если A активна
                        E = m_Vertices[A].Next;

                        // For an active start the front is simply A→A.Next, and its two ends face
                        // each other, forming the first rung of a new strip.
                        m_Vertices[A].Opposite = E;
                        m_Vertices[E].Opposite = A;
                    }

                    isFound = true;
                    break;
                }

                // Ищем очередную выпуклую вершину
                if (!isFound)
                {
                    // The stack is empty, so a new domain is started from the next vertex in index
                    // order that qualifies.
                    while (scanVertex < m_VerticesCount)
                    {
                        if (m_isTimeLimit) ThrowTimeLimitException();

                        E = scanVertex++;
                        if (!m_Vertices[E].IsActive) continue;

                        A = m_Vertices[E].Prev;
                        int prev = m_Vertices[A].Prev;
                        int next = m_Vertices[E].Next;
                        // E must be strictly convex (left turn A→E→next) and A must not be reflex
                        // (prev→A→E not a right turn); the side A→E then becomes the closed end of
                        // a new strip.
                        if (Det(A, E, next) <= 0d || Det(prev, A, E) < 0d) continue;

                        // If A already starts an edge, that edge is reused as the front; otherwise
                        // a new Deadlock edge marks the closed end where the strip begins.
                        edgeStart = m_Vertices[A].Edge;
                        if (edgeStart == NIL)
                        {
                            edgeStart = AddEdge(A, E, NIL, EdgeTypes.Deadlock);
                        }
                        else if (m_Edges[edgeStart].EdgeType == EdgeTypes.Unclosed)
                        {
                            // A carries a pending Unclosed edge: the split is dissolved by
                            // removing the edge's start and A from the ring, keeping the
                            // neighbours active, and the sweep continues from the edge paired with
                            // the Unclosed one.
                            int vertexUnclosed = m_Edges[edgeStart].A;
                            int vertexUnclosedNext = m_Vertices[vertexUnclosed].Next;
                            RemovePrevVertex(vertexUnclosed, E, true);
                            RemovePrevVertex(A, vertexUnclosedNext, true);
                            RemoveEdge(edgeStart);
                            A = vertexUnclosedNext;
                            ReplaceOppositeLink(vertexUnclosedNext, vertexUnclosed, E);
                            // RemoveEdge only marked the type, so OppositeEdge is still readable
                            // here.
                            edgeStart = m_Edges[edgeStart].OppositeEdge;
                        }

                        m_Vertices[A].Opposite = E;
                        m_Vertices[E].Opposite = A;
                        isFound = true;
                        break;
                    }

                    // Stack empty and no qualifying vertex left: every domain has been swept and
                    // the method returns.
                    if (!isFound) return;
                }

                // Both ends of the front are now consumed, so the convex scan and
                // FindVertexInTriangle ignore them.
                m_Vertices[A].IsActive = false;
                m_Vertices[E].IsActive = false;

                // Домен из двух вершин образует тупик
                if (m_Vertices[A].Prev == E)
                {
                    // A's predecessor is E, so the domain has only two vertices. A Deadlock edge
                    // E→A closes it and is paired with edgeStart as an empty strip, and the outer
                    // loop moves on.
                    int edgeDeadlock = AddEdge(E, A, NIL, EdgeTypes.Deadlock);
                    CreateEmptySegment(edgeStart, edgeDeadlock);
                    continue;
                }

                while (true)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    // Предыдущая и следующая вершины
                    int vertexPrev = m_Vertices[A].Prev;
                    // vertexPrev and vertexNext are the ring neighbours just outside the front;
                    // the front can advance to either one.
                    int vertexNext = m_Vertices[E].Next;
                    int vertex;

                    if (vertexPrev == vertexNext)
                    {
                        // Both neighbours are the same vertex, so exactly one vertex remains
                        // beyond the front. The domain ends in a triangle or a strip end,
                        // depending on which of E and that vertex already start an edge.
                        vertex = vertexPrev;
                        int edgeE = m_Vertices[E].Edge;
                        int edgeVertex = m_Vertices[vertex].Edge;
                        m_Vertices[vertex].IsActive = false;

                        // Both E and the last vertex begin edges, so three strips meet and a
                        // junction triangle is created. A corner is cloned only where the existing
                        // edge is not a pending Unclosed one, so each triangle side gets its own
                        // start vertex.
                        if (edgeVertex != NIL && edgeE != NIL)
                        {
                            // Both pending edges are reused as triangle sides and only the closing
                            // side E→A is added; the last vertex leaves the ring.
                            if (m_Edges[edgeVertex].EdgeType == EdgeTypes.Unclosed && m_Edges[edgeE].EdgeType == EdgeTypes.Unclosed)
                            {
                                int edgeEA = AddEdge(E, A, NIL, EdgeTypes.Triangle);
                                int edgeVertexTriangle = ChangeEdgeType(edgeVertex, NIL, EdgeTypes.Triangle);
                                int edgeETriangle = ChangeEdgeType(edgeE, NIL, EdgeTypes.Triangle);

                                RemoveVertex(vertex);

                                CreateSegment(edgeStart, edgeEA);
                                AddTriangle(edgeEA, edgeVertexTriangle, edgeETriangle);
                            }
                            else if (m_Edges[edgeVertex].EdgeType == EdgeTypes.Unclosed)
                            {
                                // Only the last vertex's edge is pending. It becomes a triangle
                                // side, E is cloned so E→A and V→E each start at their own copy of
                                // E, and E's old edge is paired with the new side V→E as an empty
                                // strip.
                                int EClone = SplitVertex(E, false);

                                int edgeEA = AddEdge(EClone, A, NIL, EdgeTypes.Triangle);
                                int edgeVertexTriangle = ChangeEdgeType(edgeVertex, NIL, EdgeTypes.Triangle);
                                int edgeVE = AddEdge(vertex, E, NIL, EdgeTypes.Triangle);

                                ReplaceOppositeLink(A, E, EClone);
                                CreateSegment(edgeStart, edgeEA);
                                CreateEmptySegment(edgeE, edgeVE);
                                AddTriangle(edgeEA, edgeVertexTriangle, edgeVE);
                            }
                            else if (m_Edges[edgeE].EdgeType == EdgeTypes.Unclosed)
                            {
                                // Mirror case: only E's edge is pending. A is cloned for the new
                                // side A→V, and the last vertex's old edge is paired with that
                                // side as an empty strip.
                                int AClone = SplitVertex(A, false);

                                int edgeEA = AddEdge(E, A, NIL, EdgeTypes.Triangle);
                                int edgeAV = AddEdge(AClone, vertex, NIL, EdgeTypes.Triangle);
                                int edgeETriangle = ChangeEdgeType(edgeE, NIL, EdgeTypes.Triangle);

                                CreateSegment(edgeStart, edgeEA);
                                CreateEmptySegment(edgeVertex, edgeAV);
                                AddTriangle(edgeEA, edgeAV, edgeETriangle);
                            }
                            else
                            {
                                // Neither edge is pending: all three corners are cloned, three new
                                // sides are made, and each existing edge faces one new side across
                                // an empty strip.
                                int AClone = SplitVertex(A, false);
                                int EClone = SplitVertex(E, false);
                                int vertexClone = SplitVertex(vertex, false);

                                int edgeEA = AddEdge(EClone, A, NIL, EdgeTypes.Triangle);
                                int edgeAV = AddEdge(AClone, vertex, NIL, EdgeTypes.Triangle);
                                int edgeVE = AddEdge(vertexClone, E, NIL, EdgeTypes.Triangle);

                                ReplaceOppositeLink(A, E, EClone);
                                CreateSegment(edgeStart, edgeEA);
                                CreateEmptySegment(edgeVertex, edgeAV);
                                CreateEmptySegment(edgeE, edgeVE);
                                AddTriangle(edgeEA, edgeAV, edgeVE);
                            }
                        }
                        else if (edgeE != NIL)
                        {
                            // Only E begins an edge, so the strip runs into it.
                            m_Vertices[vertex].Opposite = E;
                            if (m_Edges[edgeE].EdgeType == EdgeTypes.Unclosed)
                            {
                                int vertexUnclosed = m_Edges[edgeE].A;
                                int vertexUnclosedNext = m_Vertices[vertexUnclosed].Next;

                                // The front ran into its own starting Unclosed edge, so the strip
                                // loops back on itself. Both ends become Break edges, which
                                // BuildMediansPrimitive later turns into a closed ring median.
                                if (edgeE == edgeStart)
                                {
                                    m_Edges[edgeE].EdgeType = EdgeTypes.Break;

                                    int edgeBreak = AddEdge(E, vertex, NIL, EdgeTypes.Break);

                                    CreateSegment(edgeE, edgeBreak);
                                }
                                else
                                {
                                    // Otherwise the pending split is dissolved: edgeStart is
                                    // paired with the edge that faced the Unclosed one, Opposite
                                    // runs are retargeted across the gap, and the Unclosed edge
                                    // and its two vertices leave the ring.
                                    CreateSegment(edgeStart, m_Edges[edgeE].OppositeEdge);
                                    ReplaceOppositeLink(vertexUnclosedNext, vertexUnclosed, vertex);
                                    ReplaceOppositeLink(vertex, E, vertexUnclosedNext);
                                    m_Vertices[vertexUnclosedNext].Opposite = m_Vertices[E].Opposite;
                                    m_Vertices[vertex].Opposite = m_Vertices[vertexUnclosed].Opposite;
                                    RemovePrevVertex(vertexUnclosed, vertex, false);
                                    RemovePrevVertex(E, vertexUnclosedNext, false);
                                    RemoveEdge(edgeE);
                                }
                            }
                            else
                            {
                                // A finished edge: the strip simply ends on it.
                                CreateSegment(edgeStart, edgeE);
                            }
                        }
                        else if (edgeVertex != NIL)
                        {
                            // Only the last vertex begins an edge; handled like the case above
                            // with the roles of E and that vertex, and of A, swapped.
                            m_Vertices[A].Opposite = vertex;
                            m_Vertices[vertex].Opposite = A;
                            if (m_Edges[edgeVertex].EdgeType == EdgeTypes.Unclosed)
                            {
                                int vertexUnclosed = m_Edges[edgeVertex].A;
                                int vertexUnclosedNext = m_Vertices[vertexUnclosed].Next;

                                if (edgeVertex == edgeStart)
                                {
                                    m_Edges[edgeVertex].EdgeType = EdgeTypes.Break;

                                    int edgeBreak = AddEdge(vertex, A, NIL, EdgeTypes.Break);

                                    CreateSegment(edgeVertex, edgeBreak);
                                }
                                else
                                {
                                    CreateSegment(edgeStart, m_Edges[edgeVertex].OppositeEdge);
                                    ReplaceOppositeLink(vertexUnclosedNext, vertexUnclosed, A);
                                    ReplaceOppositeLink(A, vertex, vertexUnclosedNext);
                                    m_Vertices[vertexUnclosedNext].Opposite = m_Vertices[vertex].Opposite;
                                    m_Vertices[A].Opposite = m_Vertices[vertexUnclosed].Opposite;
                                    RemovePrevVertex(vertex, vertexUnclosedNext, false);
                                    RemovePrevVertex(vertexUnclosed, A, false);
                                    RemoveEdge(edgeVertex);
                                }
                            }
                            else
                            {
                                CreateSegment(edgeStart, edgeVertex);
                            }
                        }
                        else
                        {
                            // Neither begins an edge: the strip ends in a dead end at the last
                            // vertex, attached to whichever corner is flatter.
                            int ANext = m_Vertices[A].Next;
                            int EPrev = m_Vertices[E].Prev;

                            float AX = m_Vertices[A].X;
                            float AY = m_Vertices[A].Y;

                            float EX = m_Vertices[E].X;
                            float EY = m_Vertices[E].Y;

                            float VX = m_Vertices[vertex].X;
                            float VY = m_Vertices[vertex].Y;

                            float ANextX = m_Vertices[ANext].X;
                            float ANextY = m_Vertices[ANext].Y;

                            float EPrevX = m_Vertices[EPrev].X;
                            float EPrevY = m_Vertices[EPrev].Y;

                            // detA² / lengthsA is the squared sine of the angle at A between A→V
                            // and A→ANext, and likewise at E. Cross-multiplying compares the two
                            // squared sines without roots or division. If A's sine is smaller the
                            // closing edge is E→V, otherwise V→A.
                            double detA = Det(VX, VY, AX, AY, ANextX, ANextY);
                            double detE = Det(EPrevX, EPrevY, EX, EY, VX, VY);
                            double lengthsA = GetSqrLength(VX - AX, VY - AY) * GetSqrLength(ANextX - AX, ANextY - AY);
                            double lengthsE = GetSqrLength(VX - EX, VY - EY) * GetSqrLength(EPrevX - EX, EPrevY - EY);

                            if (detA * detA * lengthsE < detE * detE * lengthsA)
                            {
                                m_Vertices[vertex].Opposite = E;

                                int edgeEV = AddEdge(E, vertex, NIL, EdgeTypes.Deadlock);

                                CreateSegment(edgeStart, edgeEV);
                            }
                            else
                            {
                                m_Vertices[A].Opposite = vertex;
                                m_Vertices[vertex].Opposite = A;

                                int edgeVA = AddEdge(vertex, A, NIL, EdgeTypes.Deadlock);

                                CreateSegment(edgeStart, edgeVA);
                            }
                        }

                        // The domain is finished; the outer loop fetches the next edge or scans
                        // for a new start.
                        break;
                    }

                    // Определяем, какая из соседних вершин ближе к противоположному концу
                    bool isNextCloser =
                        GetSqrLength(m_Vertices[vertexNext].X - m_Vertices[A].X, m_Vertices[vertexNext].Y - m_Vertices[A].Y) <
                        GetSqrLength(m_Vertices[vertexPrev].X - m_Vertices[E].X, m_Vertices[vertexPrev].Y - m_Vertices[E].Y);

                    // isNextCloser prefers the shorter of the two diagonals, A to vertexNext or E
                    // to vertexPrev, using squared lengths. A neighbour is usable only if it lies
                    // strictly left of the front A→E; the closer one is tried first, then
                    // vertexPrev, then vertexNext when it was the farther one.
                    int checkVertex = NIL;
                    if (isNextCloser && Det(A, E, vertexNext) > 0d) checkVertex = vertexNext;
                    else if (Det(vertexPrev, A, E) > 0d) checkVertex = vertexPrev;
                    else if (!isNextCloser && Det(A, E, vertexNext) > 0d) checkVertex = vertexNext;

                    if (checkVertex == NIL)
                    {
                        // Домен не может быть закрыт треугольником
                        m_Vertices[E].IsActive = true;
                        // Neither neighbour forms a left turn with the front, so no triangle can
                        // close it. The domain is split: A is cloned active and E cloned inactive,
                        // AClone→E is left for a later sweep, and the Unclosed edge EClone→A
                        // stores AClone in Adjacent and is paired with edgeStart.
                        int AClone = SplitVertex(A, true);
                        int EClone = SplitVertex(E, false);
                        ConnectVertices(AClone, E);
                        int edgeUnclosed = AddEdge(EClone, A, AClone, EdgeTypes.Unclosed);
                        CreateSegment(edgeStart, edgeUnclosed);
                        ReplaceOppositeLink(A, E, EClone);
                        // AClone also records the Unclosed edge, so a later scan reaching AClone
                        // through Vertex.Edge finds the pending split.
                        m_Vertices[AClone].Edge = edgeUnclosed;
                        break;
                    }

                    // Checks the candidate triangle A, E, checkVertex for other vertices; NIL
                    // means it is free and the front can step onto the neighbour.
                    vertex = FindVertexInTriangle(A, E, checkVertex);
                    int side = vertex == NIL ? checkVertex : vertex;

                    // Another vertex lies in the way, so the front cannot simply advance.
                    if (side != vertexPrev && side != vertexNext)
                    {
                        // Внутри треугольника найдена другая вершина
                        if (m_Edges[edgeStart].EdgeType == EdgeTypes.Deadlock && TryToTurn(vertex, A, E))
                        {
                            // The strip started at a Deadlock edge and the chain from A to E can
                            // be turned around the blocking vertex, so the dead end is moved: the
                            // old start edge becomes an Unclosed edge from a clone of that vertex
                            // to A and is pushed for later, and the sweep continues with the clone
                            // as A.
                            int vertexClone = SplitVertex(vertex, false);
                            int AClone = SplitVertex(A, true);
                            m_Vertices[vertex].IsActive = true;
                            RemoveEdge(edgeStart);
                            edgeStart = ChangeEdge(edgeStart, vertexClone, A, AClone, EdgeTypes.Unclosed);
                            Stack.Push(edgeStart);
                            m_Vertices[AClone].Edge = edgeStart;
                            m_Edges[edgeStart].OppositeEdge = NIL;
                            ConnectVertices(AClone, vertex);
                            RotateDomen(vertexClone, A, E);
                            m_Vertices[A].Opposite = vertexClone;
                            m_Vertices[vertexClone].Opposite = E;
                            A = vertexClone;
                            continue;
                        }
                        else
                        {
                            // Otherwise a junction triangle E, A, vertex is cut off. Its two new
                            // sides A→vertex and vertex→E are pushed, so each remaining part of
                            // the domain is swept later from one of them.
                            m_Vertices[E].IsActive = true;
                            int AClone = SplitVertex(A, true);
                            int EClone = SplitVertex(E, false);
                            int vertexClone = SplitVertex(vertex, true);

                            int edgeEA = AddEdge(EClone, A, NIL, EdgeTypes.Triangle);
                            int edgeAV = AddEdge(AClone, vertex, NIL, EdgeTypes.Triangle);
                            int edgeVE = AddEdge(vertexClone, E, NIL, EdgeTypes.Triangle);

                            ReplaceOppositeLink(A, E, EClone);
                            CreateSegment(edgeStart, edgeEA);
                            AddTriangle(edgeEA, edgeAV, edgeVE);
                            Stack.Push(edgeAV);
                            Stack.Push(edgeVE);
                            break;
                        }
                    }
                    else if (side == vertexPrev)
                    {
                        // Продвигаемся в обратном направлении
                        if (m_Vertices[vertexPrev].Edge == NIL)
                        {
                            // The free triangle uses vertexPrev, so the front steps backward. If
                            // the side vertexPrev→A carries no edge, A simply moves to vertexPrev,
                            // the strip grows by one rung and the loop continues with the same E.
                            A = vertexPrev;
                            m_Vertices[A].IsActive = false;
                            m_Vertices[A].Opposite = E;
                            continue;
                        }

                        // vertexPrev starts an edge, so the front meets another strip or a pending
                        // split, and a triangle is formed instead.
                        int edgePrev = m_Vertices[vertexPrev].Edge;
                        vertex = vertexPrev;
                        if (m_Edges[edgePrev].EdgeType == EdgeTypes.Unclosed)
                        {
                            int vertexUnclosed = m_Edges[edgePrev].A;
                            int vertexUnclosedNext = m_Vertices[vertexUnclosed].Next;

                            // If the pending split faces a Deadlock edge and its chain can be
                            // turned around E, both edges and two vertices are removed, the sweep
                            // absorbs that dead end, and the loop continues with a new A.
                            if (m_Edges[edgePrev].OppositeEdge != NIL && m_Edges[m_Edges[edgePrev].OppositeEdge].EdgeType == EdgeTypes.Deadlock && TryToTurn(E, vertexUnclosedNext, vertexUnclosed))
                            {
                                RemovePrevVertex(vertex, vertexUnclosedNext, false);
                                RemovePrevVertex(vertexUnclosed, A, false);
                                RemoveEdge(m_Edges[edgePrev].OppositeEdge);
                                RemoveEdge(edgePrev);
                                RotateDomen(E, vertexUnclosedNext, A);
                                m_Vertices[vertexUnclosedNext].Opposite = E;
                                A = vertexUnclosedNext;
                                continue;
                            }

                            // Otherwise the pending edge becomes a triangle side, and V→E is
                            // pushed so the sweep continues beyond the triangle.
                            int EClone = SplitVertex(E, false);
                            m_Vertices[E].IsActive = true;

                            int edgeEA = AddEdge(EClone, A, NIL, EdgeTypes.Triangle);
                            int edgePrevTriangle = ChangeEdgeType(edgePrev, NIL, EdgeTypes.Triangle);
                            int edgeVE = AddEdge(vertex, E, NIL, EdgeTypes.Triangle);

                            ReplaceOppositeLink(A, E, EClone);
                            CreateSegment(edgeStart, edgeEA);
                            AddTriangle(edgeEA, edgePrevTriangle, edgeVE);
                            Stack.Push(edgeVE);
                            break;
                        }
                        else
                        {
                            // A finished edge: all three corners are cloned, and the existing edge
                            // faces the new side A→V across an empty strip.
                            int EClone = SplitVertex(E, false);
                            m_Vertices[E].IsActive = true;
                            m_Vertices[vertex].IsActive = false;

                            int vertexClone = SplitVertex(vertex, true);
                            int AClone = SplitVertex(A, false);

                            int edgeEA = AddEdge(EClone, A, NIL, EdgeTypes.Triangle);
                            int edgeAV = AddEdge(AClone, vertex, NIL, EdgeTypes.Triangle);
                            int edgeVE = AddEdge(vertexClone, E, NIL, EdgeTypes.Triangle);

                            ReplaceOppositeLink(A, E, EClone);
                            CreateSegment(edgeStart, edgeEA);
                            CreateEmptySegment(edgeAV, edgePrev);
                            AddTriangle(edgeEA, edgeAV, edgeVE);
                            Stack.Push(edgeVE);
                            break;
                        }
                    }
                    else
                    {
                        // Продвигаемся в прямом направлении
                        if (m_Vertices[E].Edge == NIL)
                        {
                            // Mirror of the backward case, used when the free triangle takes
                            // vertexNext. If the side E→vertexNext carries no edge, E moves
                            // forward and the strip grows by one rung.
                            E = vertexNext;
                            m_Vertices[E].IsActive = false;
                            m_Vertices[A].Opposite = E;
                            m_Vertices[E].Opposite = A;
                            continue;
                        }

                        // The side E→vertexNext is an edge, so a triangle is formed as in the
                        // backward case with the roles swapped.
                        int edgeNext = m_Vertices[E].Edge;
                        vertex = vertexNext;
                        if (m_Edges[edgeNext].EdgeType == EdgeTypes.Unclosed)
                        {
                            int vertexUnclosed = m_Edges[edgeNext].A;
                            int vertexUnclosedNext = m_Vertices[vertexUnclosed].Next;

                            // Absorbing a facing dead end works as in the backward case, this time
                            // turning the chain around A.
                            if (m_Edges[edgeNext].OppositeEdge != NIL && m_Edges[m_Edges[edgeNext].OppositeEdge].EdgeType == EdgeTypes.Deadlock && TryToTurn(A, vertexUnclosedNext, vertexUnclosed))
                            {
                                RemovePrevVertex(E, vertexUnclosedNext, false);
                                RemovePrevVertex(vertexUnclosed, vertex, false);
                                RemoveEdge(m_Edges[edgeNext].OppositeEdge);
                                RemoveEdge(edgeNext);
                                RotateDomen(A, vertexUnclosedNext, vertex);
                                m_Vertices[vertexUnclosedNext].Opposite = m_Vertices[E].Opposite;
                                ReplaceOppositeLink(A, E, vertexUnclosedNext);
                                m_Vertices[A].Opposite = vertex;
                                E = vertex;
                                m_Vertices[E].IsActive = false;
                                continue;
                            }

                            // The pending edge becomes a triangle side, and A→V is pushed for a
                            // later sweep.
                            int AClone = SplitVertex(A, true);

                            int edgeEA = AddEdge(E, A, NIL, EdgeTypes.Triangle);
                            int edgeAV = AddEdge(AClone, vertex, NIL, EdgeTypes.Triangle);
                            int edgeNextTriangle = ChangeEdgeType(edgeNext, NIL, EdgeTypes.Triangle);

                            CreateSegment(edgeStart, edgeEA);
                            AddTriangle(edgeEA, edgeAV, edgeNextTriangle);
                            Stack.Push(edgeAV);
                            break;
                        }
                        else
                        {
                            // A finished edge: all three corners are cloned, and the new side V→E
                            // faces the existing edge across an empty strip.
                            int AClone = SplitVertex(A, true);
                            int vertexClone = SplitVertex(vertex, false);
                            int EClone = SplitVertex(E, false);

                            int edgeEA = AddEdge(EClone, A, NIL, EdgeTypes.Triangle);
                            int edgeAV = AddEdge(AClone, vertex, NIL, EdgeTypes.Triangle);
                            int edgeVE = AddEdge(vertexClone, E, NIL, EdgeTypes.Triangle);

                            ReplaceOppositeLink(A, E, EClone);
                            CreateSegment(edgeStart, edgeEA);
                            CreateEmptySegment(edgeVE, edgeNext);
                            AddTriangle(edgeEA, edgeAV, edgeVE);
                            Stack.Push(edgeAV);
                            break;
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Возвращает показатель качества триангуляции для задного треугольника.
        /// </summary>
        /// <param name="A">Вершина A.</param>
        /// <param name="B">Вершина B.</param>
        /// <param name="C">Вершина C.</param>
        /// <returns>Коэффициент заданного треугольника.</returns>
        private static float GetTriangleQuality(int A, int B, int C)
        {
            float AX = m_Vertices[A].X;
            float AY = m_Vertices[A].Y;
            float BX = m_Vertices[B].X;
            float BY = m_Vertices[B].Y;
            float CX = m_Vertices[C].X;
            float CY = m_Vertices[C].Y;

            // The three expressions are the same doubled signed area computed from each corner.
            // They agree in exact arithmetic but are computed separately, and their sign follows
            // the vertex order.
            float area = (BY - AY) * (CX - AX) - (BX - AX) * (CY - AY);
            float areaAB = (CY - BY) * (AX - BX) - (CX - BX) * (AY - BY);
            float areaBC = (AY - CY) * (BX - CX) - (AX - CX) * (BY - CY);

            // A zero in any of them means a degenerate triangle. It scores +∞, so no optimizer
            // step moves toward it.
            if (area * areaAB * areaBC == 0f) return float.PositiveInfinity;

            float dlabsqr = (BX - AX) * (BX - AX) + (BY - AY) * (BY - AY);
            float dlbcsqr = (BX - CX) * (BX - CX) + (BY - CY) * (BY - CY);
            float dlcasqr = (AX - CX) * (AX - CX) + (AY - CY) * (AY - CY);

            // Sum over the three corners of the product of the two adjacent squared side lengths,
            // divided by the doubled area. Example: A(0,0), B(0,1), C(1,0) has doubled area 1 and
            // squared sides 1, 2, 1, giving 1 + 2 + 2 = 5. Flat triangles score high, the value
            // also grows with size, and the optimizers accept only strictly lower values.
            return dlcasqr * dlabsqr / area + dlabsqr * dlbcsqr / areaAB + dlbcsqr * dlcasqr / areaBC;
        }


        /// <summary>
        /// Оптимизирует заданный треугольник, сдвигая вершину A вперед по контуру.
        /// </summary>
        /// <param name="edgeAB">Ребро, начинающееся в точке A.</param>
        /// <param name="edgeBC">Ребро, начинающееся в точке B.</param>
        /// <param name="edgeCA">Ребро, начинающееся в точке C.</param>
        /// <returns>Оптимизировалась ли точка.</returns>
        private static bool OptimizeTriangleVertexFwd(int edgeAB, int edgeBC, int edgeCA)
        {
            // B and C stay fixed; the corner at the end of side C→A is slid forward along the ring
            // that continues from C.Next, over contour vertices that carry no edge.
            int B = m_Edges[edgeBC].A;
            int C = m_Edges[edgeCA].A;

            int next = m_Vertices[C].Next;
            // Baseline score for the current corner position.
            float quality = GetTriangleQuality(next, B, C);
            int vert = next;
            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // Vertices that start an edge are junctions or strip ends and cannot be passed.
                if (m_Vertices[vert].Edge != NIL) break;

                int vertNext = m_Vertices[vert].Next;
                // Stops when the next triangle would be degenerate or inverted (vertNext not
                // strictly right of B→C), or when the ring does not turn left at vert.
                if (Det(vertNext, B, C) >= 0d) break;
                if (Det(B, vert, vertNext) <= 0d) break;

                float newQuality = GetTriangleQuality(vertNext, B, C);
                // Only strict improvement continues, so the walk stops at the first local minimum
                // of the score.
                if (newQuality >= quality) break;

                // Если препятствует сгибанию срединных линий
                bool isBlocked = false;
                // Blocking test: walking backward from C to the vertex opposite vertNext, any side
                // that does not have vertNext strictly on its right stops the slide, since the
                // corner would then cross that side.
                int end = m_Vertices[vertNext].Opposite;
                for (int start = C; start != end; start = m_Vertices[start].Prev)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();
                    if (Det(vertNext, start, m_Vertices[start].Prev) >= 0d)
                    {
                        isBlocked = true;
                        break;
                    }
                }
                if (isBlocked) break;

                vert = vertNext;
                quality = newQuality;
            }

            // No step was accepted, so nothing changes.
            if (vert == next) return false;

            int A = m_Edges[edgeAB].A;
            int AN = m_Vertices[A].Next;

            // Instead of creating edges, vertex A is moved: it takes vert's coordinates and place
            // in the ring, while next takes A's former predecessor and opposite. The vertices
            // between them change sides in the ring.
            m_Vertices[next].Prev = m_Vertices[A].Prev;
            m_Vertices[m_Vertices[next].Prev].Next = next;
            m_Vertices[next].Opposite = m_Vertices[A].Opposite;
            m_Vertices[A].X = m_Vertices[vert].X;
            m_Vertices[A].Y = m_Vertices[vert].Y;
            m_Vertices[A].Prev = m_Vertices[vert].Prev;
            m_Vertices[m_Vertices[A].Prev].Next = A;
            m_Vertices[C].Next = vert;
            m_Vertices[vert].Prev = C;

            // The Opposite links are then retargeted: the run facing A after AN now faces next,
            // and the two RotateDomen calls make the shifted ranges face vert and AN.
            ReplaceOppositeLink(AN, A, next);
            RotateDomen(vert, m_Vertices[vert].Opposite, C);
            RotateDomen(AN, next, A);

            // The new rungs: vert faces C and AN faces the moved A.
            m_Vertices[vert].Opposite = C;
            m_Vertices[AN].Opposite = A;

            return true;
        }


        /// <summary>
        /// Оптимизирует заданный треугольник по вершине A.
        /// </summary>
        /// <param name="edgeAB">Ребро доминанты, образующей вершину A.</param>
        /// <param name="edgeBC">Ребро домена, примыкающее к вершине A.</param>
        /// <param name="edgeCA">Ребро, соединяющее вершины B и C.</param>
        /// <returns>Оптимизировалась ли точка.</returns>
        private static bool OptimizeTriangleVertexBwd(int edgeAB, int edgeBC, int edgeCA)
        {
            // Mirror of the forward slide: the corner A is slid backward along Prev while the
            // triangle keeps C and the vertex after A.
            int A = m_Edges[edgeAB].A;
            int C = m_Edges[edgeCA].A;

            int prev = m_Vertices[A].Next;
            float quality = GetTriangleQuality(A, prev, C);
            int vert = A;
            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                int vertPrev = m_Vertices[vert].Prev;
                // A predecessor that starts an edge cannot be passed.
                if (m_Vertices[vertPrev].Edge != NIL) break;
                // Stops when the triangle would be degenerate or inverted, or the ring does not
                // turn right at vert.
                if (Det(vertPrev, prev, C) >= 0d) break;
                if (Det(C, vert, vertPrev) >= 0d) break;

                // Если препятствует сгибанию срединных линий
                bool isBlocked = false;
                // Blocking test in the forward direction, from prev to the vertex opposite vert;
                // any side that vertPrev does not see on its right stops the slide.
                int end = m_Vertices[vert].Opposite;
                for (int start = prev; start != end; start = m_Vertices[start].Next)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();
                    if (Det(vertPrev, m_Vertices[start].Next, start) >= 0d)
                    {
                        isBlocked = true;
                        break;
                    }
                }
                if (isBlocked) break;

                float newQuality = GetTriangleQuality(vertPrev, prev, C);
                // As in the forward slide, only strict improvement continues.
                if (newQuality >= quality) break;

                vert = vertPrev;
                quality = newQuality;
            }

            // No step was accepted.
            if (vert == A) return false;

            int C1 = m_Vertices[C].Next;

            // A takes vert's coordinates and ring position, while C1 (the vertex after C) takes
            // A's former predecessor; the skipped vertices change sides.
            m_Vertices[C1].Prev = m_Vertices[A].Prev;
            m_Vertices[m_Vertices[C1].Prev].Next = C1;
            m_Vertices[A].Opposite = m_Vertices[vert].Opposite;
            m_Vertices[A].X = m_Vertices[vert].X;
            m_Vertices[A].Y = m_Vertices[vert].Y;
            m_Vertices[A].Prev = m_Vertices[vert].Prev;
            m_Vertices[m_Vertices[A].Prev].Next = A;
            m_Vertices[C].Next = vert;
            m_Vertices[vert].Prev = C;

            // Opposite links are retargeted so the vertices from prev face A and those from vert
            // face C.
            RotateDomen(A, prev, m_Vertices[vert].Opposite);
            m_Vertices[prev].Opposite = A;

            RotateDomen(C, vert, m_Vertices[C].Opposite);
            m_Vertices[vert].Opposite = C;

            return true;
        }


        /// <summary>
        /// Выполняет оптимизацию смежных треугольников.
        /// </summary>
        /// <param name="triangleFirst">Первый треугольник.</param>
        /// <param name="triangleSecond">Второй треугольник.</param>
        /// <returns>Был ли оптимизирован треугольник.</returns>
        private static bool OptimizeAdjacentTriangles(int triangleFirst, int triangleSecond)
        {
            // Reads the six sides. The two triangles must share an empty strip, meaning one side
            // of each is paired with one side of the other through OppositeEdge.
            int edgeFistAB = m_Triangles[triangleFirst].EdgeAB;
            int edgeFistBC = m_Triangles[triangleFirst].EdgeBC;
            int edgeFistCA = m_Triangles[triangleFirst].EdgeCA;
            int edgeSecondAB = m_Triangles[triangleSecond].EdgeAB;
            int edgeSecondBC = m_Triangles[triangleSecond].EdgeBC;
            int edgeSecondCA = m_Triangles[triangleSecond].EdgeCA;
            int edgeFurstA;
            int edgeFurstB;
            int edgeFurstC;
            int edgeSecondA;
            int edgeSecondB;
            int edgeSecondC;

            // The nine branches cover every pairing of a side of the first triangle with a side of
            // the second and rotate the labels so that the paired sides become c1 and c2, with a,
            // b, c kept in cyclic order.
            if (m_Edges[edgeFistCA].OppositeEdge == edgeSecondCA)
            {
                edgeFurstA = edgeFistAB;
                edgeFurstB = edgeFistBC;
                edgeFurstC = edgeFistCA;
                edgeSecondA = edgeSecondAB;
                edgeSecondB = edgeSecondBC;
                edgeSecondC = edgeSecondCA;
            }
            else if (m_Edges[edgeFistCA].OppositeEdge == edgeSecondAB)
            {
                edgeFurstA = edgeFistAB;
                edgeFurstB = edgeFistBC;
                edgeFurstC = edgeFistCA;
                edgeSecondA = edgeSecondBC;
                edgeSecondB = edgeSecondCA;
                edgeSecondC = edgeSecondAB;
            }
            else if (m_Edges[edgeFistCA].OppositeEdge == edgeSecondBC)
            {
                edgeFurstA = edgeFistAB;
                edgeFurstB = edgeFistBC;
                edgeFurstC = edgeFistCA;
                edgeSecondA = edgeSecondCA;
                edgeSecondB = edgeSecondAB;
                edgeSecondC = edgeSecondBC;
            }
            else if (m_Edges[edgeFistAB].OppositeEdge == edgeSecondCA)
            {
                edgeFurstA = edgeFistBC;
                edgeFurstB = edgeFistCA;
                edgeFurstC = edgeFistAB;
                edgeSecondA = edgeSecondAB;
                edgeSecondB = edgeSecondBC;
                edgeSecondC = edgeSecondCA;
            }
            else if (m_Edges[edgeFistAB].OppositeEdge == edgeSecondAB)
            {
                edgeFurstA = edgeFistBC;
                edgeFurstB = edgeFistCA;
                edgeFurstC = edgeFistAB;
                edgeSecondA = edgeSecondBC;
                edgeSecondB = edgeSecondCA;
                edgeSecondC = edgeSecondAB;
            }
            else if (m_Edges[edgeFistAB].OppositeEdge == edgeSecondBC)
            {
                edgeFurstA = edgeFistBC;
                edgeFurstB = edgeFistCA;
                edgeFurstC = edgeFistAB;
                edgeSecondA = edgeSecondCA;
                edgeSecondB = edgeSecondAB;
                edgeSecondC = edgeSecondBC;
            }
            else if (m_Edges[edgeFistBC].OppositeEdge == edgeSecondCA)
            {
                edgeFurstA = edgeFistCA;
                edgeFurstB = edgeFistAB;
                edgeFurstC = edgeFistBC;
                edgeSecondA = edgeSecondAB;
                edgeSecondB = edgeSecondBC;
                edgeSecondC = edgeSecondCA;
            }
            else if (m_Edges[edgeFistBC].OppositeEdge == edgeSecondAB)
            {
                edgeFurstA = edgeFistCA;
                edgeFurstB = edgeFistAB;
                edgeFurstC = edgeFistBC;
                edgeSecondA = edgeSecondBC;
                edgeSecondB = edgeSecondCA;
                edgeSecondC = edgeSecondAB;
            }
            else if (m_Edges[edgeFistBC].OppositeEdge == edgeSecondBC)
            {
                edgeFurstA = edgeFistCA;
                edgeFurstB = edgeFistAB;
                edgeFurstC = edgeFistBC;
                edgeSecondA = edgeSecondCA;
                edgeSecondB = edgeSecondAB;
                edgeSecondC = edgeSecondBC;
            }
            else
            {
                // No pairing means the triangles do not share a strip; the structure is treated as
                // inconsistent and an exception is thrown.
                throw new Exception("Ошибка оптимизации");
            }

            int a1 = edgeFurstA;
            int b1 = edgeFurstB;
            int c1 = edgeFurstC;
            int a2 = edgeSecondA;
            int b2 = edgeSecondB;
            int c2 = edgeSecondC;

            // Compares the current pair with the pair obtained by switching the shared diagonal,
            // where a1, b1, b2, a2 stand for the start vertices of those sides. The switch is made
            // only if it strictly lowers the summed score.
            if (GetTriangleQuality(m_Edges[a1].A, m_Edges[b1].A, m_Edges[c1].A) + GetTriangleQuality(m_Edges[a2].A, m_Edges[b2].A, m_Edges[c2].A) <= GetTriangleQuality(m_Edges[a1].A, m_Edges[b1].A, m_Edges[b2].A) + GetTriangleQuality(m_Edges[b1].A, m_Edges[a2].A, m_Edges[b2].A)) return false;
            // Both new triangles must also keep the negative Det orientation, otherwise the switch
            // would fold them.
            if (Det(m_Edges[a1].A, m_Edges[b1].A, m_Edges[b2].A) >= 0d) return false;
            if (Det(m_Edges[b1].A, m_Edges[a2].A, m_Edges[b2].A) >= 0d) return false;

            int a1new = c2;
            int c2new = c1;

            // The switch moves vertices rather than edges: the starts of c2 and c1 take the
            // coordinates of b1's and b2's starts, so the same edge slots now describe the new
            // pair without relinking the ring.
            m_Vertices[m_Edges[a1new].A].X = m_Vertices[m_Edges[b1].A].X;
            m_Vertices[m_Edges[a1new].A].Y = m_Vertices[m_Edges[b1].A].Y;
            m_Vertices[m_Edges[c2new].A].X = m_Vertices[m_Edges[b2].A].X;
            m_Vertices[m_Edges[c2new].A].Y = m_Vertices[m_Edges[b2].A].Y;

            // Adjacent values and the triangle records are rewritten for the new assignment: first
            // = a1, c2, b2 and second = a2, c1, b1.
            m_Edges[a1].Adjacent = triangleFirst;
            m_Edges[a1new].Adjacent = triangleFirst;
            m_Edges[b2].Adjacent = triangleFirst;
            m_Edges[a2].Adjacent = triangleSecond;
            m_Edges[c2new].Adjacent = triangleSecond;
            m_Edges[b1].Adjacent = triangleSecond;

            m_Triangles[triangleFirst].EdgeAB = a1;
            m_Triangles[triangleFirst].EdgeBC = a1new;
            m_Triangles[triangleFirst].EdgeCA = b2;
            m_Triangles[triangleSecond].EdgeAB = a2;
            m_Triangles[triangleSecond].EdgeBC = c2new;
            m_Triangles[triangleSecond].EdgeCA = b1;

            // Both changed triangles are queued for another optimizer sweep.
            m_Triangles[triangleFirst].MustOptimize = true;
            m_Triangles[triangleSecond].MustOptimize = true;

            return true;
        }


        /// <summary>
        /// Выполняет оптимизацию заданного треугольника.
        /// </summary>
        /// <param name="triangle">Индекс треугольника.</param>
        /// <returns>Был ли оптимизирован треугольник.</returns>
        private static bool OptimizeTriangle(int triangle)
        {
            int edgeAB = m_Triangles[triangle].EdgeAB;
            int edgeBC = m_Triangles[triangle].EdgeBC;
            int edgeCA = m_Triangles[triangle].EdgeCA;

            bool isOptimized = false;

            // Cycles through the corners AB, BC, CA, trying a forward slide and then a backward
            // one at each. j counts remaining attempts: starting at 3, each corner is tried once,
            // and any success resets it to 2, so the loop ends after the two corners following the
            // last success also fail. Example: AB fails, BC succeeds, CA fails, AB fails, and j
            // drops below zero.
            int j = 3;
            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                if (--j < 0) break;
                if (OptimizeTriangleVertexFwd(edgeAB, edgeBC, edgeCA))
                {
                    isOptimized = true;
                    j = 2;
                }
                else if (OptimizeTriangleVertexBwd(edgeAB, edgeBC, edgeCA))
                {
                    isOptimized = true;
                    j = 2;
                }

                if (--j < 0) break;
                if (OptimizeTriangleVertexFwd(edgeBC, edgeCA, edgeAB))
                {
                    isOptimized = true;
                    j = 2;
                }
                else if (OptimizeTriangleVertexBwd(edgeBC, edgeCA, edgeAB))
                {
                    isOptimized = true;
                    j = 2;
                }

                if (--j < 0) break;
                if (OptimizeTriangleVertexFwd(edgeCA, edgeAB, edgeBC))
                {
                    isOptimized = true;
                    j = 2;
                }
                else if (OptimizeTriangleVertexBwd(edgeCA, edgeAB, edgeBC))
                {
                    isOptimized = true;
                    j = 2;
                }
            }

            // Side AB faces a Deadlock edge. If the strip ending there can be turned around corner
            // C, the triangle is dissolved and the strips beyond its other two sides are joined.
            int edgeA = m_Edges[edgeAB].A;
            EdgeTypes edgeAOpposite = m_Edges[m_Edges[edgeAB].OppositeEdge].EdgeType;
            int edgeAatA = m_Vertices[edgeA].Next;
            if (edgeAOpposite == EdgeTypes.Deadlock && TryToTurn(m_Edges[edgeCA].A, edgeAatA, edgeA))
            {
                // If sides BC and CA are paired with each other the triangle closes on itself and
                // is left in place.
                if (m_Edges[edgeBC].OppositeEdge == edgeCA) return isOptimized;

                int a1 = m_Edges[edgeAB].A;

                int b1 = m_Edges[edgeBC].A;

                int c1 = m_Edges[edgeCA].A;
                int c1N = m_Vertices[c1].Next;

                int a1N = m_Vertices[a1].Next;

                int b1N = m_Vertices[b1].Next;

                // All three sides and the facing dead end are marked removed, one vertex of each
                // corner is removed from the ring, and the Opposite runs are retargeted before the
                // strips beyond CA and BC are paired.
                RemoveEdge(m_Edges[edgeAB].OppositeEdge);
                RemoveEdge(edgeAB);
                RemoveEdge(edgeBC);
                RemoveEdge(edgeCA);

                RemovePrevVertex(a1, c1N, false);
                RemovePrevVertex(b1, a1N, false);
                RemovePrevVertex(c1, b1N, false);

                ReplaceOppositeLink(c1N, c1, b1N);
                ReplaceOppositeLink(b1N, b1, a1N);

                RotateDomen(b1N, a1N, c1N);

                m_Vertices[b1N].Opposite = m_Vertices[c1].Opposite;
                m_Vertices[a1N].Opposite = m_Vertices[b1].Opposite;

                // Swap-removal may move another triangle into this slot. OptimizeTriangulation's
                // descending loop has already passed that slot in this sweep, so the moved
                // triangle is reached again only through its MustOptimize flag.
                RemoveTriangle(triangle);

                CreateSegment(m_Edges[edgeCA].OppositeEdge, m_Edges[edgeBC].OppositeEdge);

                // Triangles on the far ends of the joined strip are queued again.
                if (m_Edges[m_Edges[edgeCA].OppositeEdge].EdgeType == EdgeTypes.Triangle) m_Triangles[m_Edges[m_Edges[edgeCA].OppositeEdge].Adjacent].MustOptimize = true;
                if (m_Edges[m_Edges[edgeBC].OppositeEdge].EdgeType == EdgeTypes.Triangle) m_Triangles[m_Edges[m_Edges[edgeBC].OppositeEdge].Adjacent].MustOptimize = true;

                return true;
            }

            int edgeB = m_Edges[edgeBC].A;
            EdgeTypes edgeBOpposite = m_Edges[m_Edges[edgeBC].OppositeEdge].EdgeType;
            int edgeBatB = m_Vertices[edgeB].Next;
            // Same dissolution when side BC faces a Deadlock edge, with the roles rotated so the
            // strip is turned around A.
            if (edgeBOpposite == EdgeTypes.Deadlock && TryToTurn(m_Edges[edgeAB].A, edgeBatB, edgeB))
            {
                if (m_Edges[edgeAB].OppositeEdge == edgeCA) return isOptimized;

                int a1 = m_Edges[edgeAB].A;

                int b1 = m_Edges[edgeBC].A;

                int c1 = m_Edges[edgeCA].A;
                int c1N = m_Vertices[c1].Next;

                int a1N = m_Vertices[a1].Next;

                int b1N = m_Vertices[b1].Next;

                RemoveEdge(m_Edges[edgeBC].OppositeEdge);
                RemoveEdge(edgeAB);
                RemoveEdge(edgeBC);
                RemoveEdge(edgeCA);

                RemovePrevVertex(a1, c1N, false);
                RemovePrevVertex(b1, a1N, false);
                RemovePrevVertex(c1, b1N, false);

                ReplaceOppositeLink(a1N, a1, c1N);
                ReplaceOppositeLink(c1N, c1, b1N);

                RotateDomen(c1N, b1N, a1N);

                m_Vertices[c1N].Opposite = m_Vertices[a1].Opposite;
                m_Vertices[b1N].Opposite = m_Vertices[c1].Opposite;

                RemoveTriangle(triangle);

                CreateSegment(m_Edges[edgeAB].OppositeEdge, m_Edges[edgeCA].OppositeEdge);

                if (m_Edges[m_Edges[edgeAB].OppositeEdge].EdgeType == EdgeTypes.Triangle) m_Triangles[m_Edges[m_Edges[edgeAB].OppositeEdge].Adjacent].MustOptimize = true;
                if (m_Edges[m_Edges[edgeCA].OppositeEdge].EdgeType == EdgeTypes.Triangle) m_Triangles[m_Edges[m_Edges[edgeCA].OppositeEdge].Adjacent].MustOptimize = true;

                return true;
            }

            int edgeC = m_Edges[edgeCA].A;
            EdgeTypes edgeCOpposite = m_Edges[m_Edges[edgeCA].OppositeEdge].EdgeType;
            int edgeCatC = m_Vertices[edgeC].Next;
            // Same dissolution when side CA faces a Deadlock edge, turned around B.
            if (edgeCOpposite == EdgeTypes.Deadlock && TryToTurn(m_Edges[edgeBC].A, edgeCatC, edgeC))
            {
                if (m_Edges[edgeAB].OppositeEdge == edgeBC) return true;

                int a1 = m_Edges[edgeAB].A;

                int b1 = m_Edges[edgeBC].A;

                int c1 = m_Edges[edgeCA].A;
                int c1N = m_Vertices[c1].Next;

                int a1N = m_Vertices[a1].Next;

                int b1N = m_Vertices[b1].Next;

                RemoveEdge(m_Edges[edgeCA].OppositeEdge);
                RemoveEdge(edgeAB);
                RemoveEdge(edgeBC);
                RemoveEdge(edgeCA);

                RemovePrevVertex(a1, c1N, false);
                RemovePrevVertex(b1, a1N, false);
                RemovePrevVertex(c1, b1N, false);

                ReplaceOppositeLink(b1N, b1, a1N);
                ReplaceOppositeLink(a1N, a1, c1N);

                RotateDomen(a1N, c1N, b1N);

                m_Vertices[a1N].Opposite = m_Vertices[b1].Opposite;
                m_Vertices[c1N].Opposite = m_Vertices[a1].Opposite;

                RemoveTriangle(triangle);

                CreateSegment(m_Edges[edgeAB].OppositeEdge, m_Edges[edgeBC].OppositeEdge);

                if (m_Edges[m_Edges[edgeAB].OppositeEdge].EdgeType == EdgeTypes.Triangle) m_Triangles[m_Edges[m_Edges[edgeAB].OppositeEdge].Adjacent].MustOptimize = true;
                if (m_Edges[m_Edges[edgeBC].OppositeEdge].EdgeType == EdgeTypes.Triangle) m_Triangles[m_Edges[m_Edges[edgeBC].OppositeEdge].Adjacent].MustOptimize = true;

                return isOptimized;
            }

            // A slide changed the triangle's shape, so the triangles beyond all three sides are
            // queued.
            if (isOptimized)
            {
                if (m_Edges[m_Edges[edgeBC].OppositeEdge].EdgeType == EdgeTypes.Triangle) m_Triangles[m_Edges[m_Edges[edgeBC].OppositeEdge].Adjacent].MustOptimize = true;
                if (m_Edges[m_Edges[edgeAB].OppositeEdge].EdgeType == EdgeTypes.Triangle) m_Triangles[m_Edges[m_Edges[edgeAB].OppositeEdge].Adjacent].MustOptimize = true;
                if (m_Edges[m_Edges[edgeCA].OppositeEdge].EdgeType == EdgeTypes.Triangle) m_Triangles[m_Edges[m_Edges[edgeCA].OppositeEdge].Adjacent].MustOptimize = true;
            }

            // A side whose start vertex's Next.Next is itself belongs to a ring of only two
            // vertices, an empty strip. If the other end of that strip is a triangle too,
            // OptimizeAdjacentTriangles may switch their shared diagonal.
            if (m_Vertices[m_Vertices[m_Edges[edgeAB].A].Next].Next == m_Edges[edgeAB].A)
            {
                if (m_Edges[m_Edges[edgeAB].OppositeEdge].EdgeType == EdgeTypes.Triangle && OptimizeAdjacentTriangles(triangle, m_Edges[m_Edges[edgeAB].OppositeEdge].Adjacent)) return true;
            }

            if (m_Vertices[m_Vertices[m_Edges[edgeBC].A].Next].Next == m_Edges[edgeBC].A)
            {
                if (m_Edges[m_Edges[edgeBC].OppositeEdge].EdgeType == EdgeTypes.Triangle && OptimizeAdjacentTriangles(triangle, m_Edges[m_Edges[edgeBC].OppositeEdge].Adjacent)) return true;
            }

            if (m_Vertices[m_Vertices[m_Edges[edgeCA].A].Next].Next == m_Edges[edgeCA].A)
            {
                if (m_Edges[m_Edges[edgeCA].OppositeEdge].EdgeType == EdgeTypes.Triangle && OptimizeAdjacentTriangles(triangle, m_Edges[m_Edges[edgeCA].OppositeEdge].Adjacent)) return true;
            }

            return isOptimized;
        }


        /// <summary>
        /// Выполняет оптимизацию треугольников триангуляции.
        /// </summary>
        private static void OptimizeTriangulation()
        {
            int triangle;

            // Nothing to do without triangles.
            if (m_TrianglesCount < 1) return;

            // Every triangle is queued once at the start.
            for (triangle = m_TrianglesCount - 1; triangle >= 0; triangle--)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                m_Triangles[triangle].MustOptimize = true;
            }

            bool loopTriangle = true;
            // Repeats full sweeps until a sweep changes nothing. Each change queues only the
            // triangles it affected, so later sweeps do less work, and ending depends on the
            // strict-improvement tests inside the optimizers.
            while (loopTriangle)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                loopTriangle = false;
                // Descending order: when RemoveTriangle moves the last triangle into the current
                // slot, that triangle was already passed in this sweep and is picked up in the
                // next one if its flag is set.
                for (triangle = m_TrianglesCount - 1; triangle >= 0; triangle--)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    if (m_Triangles[triangle].MustOptimize)
                    {
                        // The flag is cleared before optimizing, so the triangle can be queued
                        // again by itself or by a neighbour.
                        m_Triangles[triangle].MustOptimize = false;
                        if (OptimizeTriangle(triangle)) loopTriangle = true;
                    }
                }
            }
        }


        /// <summary>
        /// Сокращает количество тупиков путем "упаковки" сегментов тупиков, насколько это возможно.
        /// </summary>
        private static void OptimizeDeadlocks()
        {
            // Each Deadlock edge marks a strip's closed end; this loop slides that end along the
            // ring one vertex at a time toward a sharper corner.
            for (int edge = 0; edge < m_EdgesCount; edge++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                if (m_Edges[edge].EdgeType == EdgeTypes.Deadlock)
                {
                    bool isOptimize;
                    do
                    {
                        if (m_isTimeLimit) ThrowTimeLimitException();

                        isOptimize = false;
                        // Looks at six consecutive ring vertices around the dead end, named APP,
                        // AP, A, APN, APNN and APNNN after their Prev/Next steps from the edge's
                        // start.
                        int vertexA = m_Edges[edge].A;
                        int vertexAPrev = m_Vertices[vertexA].Prev;
                        int vertexAPN = m_Vertices[vertexA].Next;
                        int vertexAPNN = m_Vertices[vertexAPN].Next;
                        int vertexAPPrev;
                        int vertexAPNNNext;
                        // Rings of two or three vertices are too short to slide in.
                        if (vertexAPrev == vertexAPN || vertexAPrev == vertexAPNN) break;
                        vertexAPPrev = m_Vertices[vertexAPrev].Prev;
                        vertexAPNNNext = m_Vertices[vertexAPNN].Next;
                        float APPX = m_Vertices[vertexAPPrev].X;
                        float APPY = m_Vertices[vertexAPPrev].Y;
                        float APX = m_Vertices[vertexAPrev].X;
                        float APY = m_Vertices[vertexAPrev].Y;
                        float AX = m_Vertices[vertexA].X;
                        float AY = m_Vertices[vertexA].Y;
                        float APNX = m_Vertices[vertexAPN].X;
                        float APNY = m_Vertices[vertexAPN].Y;
                        float APNNX = m_Vertices[vertexAPNN].X;
                        float APNNY = m_Vertices[vertexAPNN].Y;
                        float APNNNX = m_Vertices[vertexAPNNNext].X;
                        float APNNNY = m_Vertices[vertexAPNNNext].Y;

                        // a1…a4 are the turns at the four inner corners, and l1…l5 the squared
                        // lengths of the five sides between the six vertices.
                        double a1 = Det(APPX, APPY, APX, APY, AX, AY);
                        double a2 = Det(APX, APY, AX, AY, APNX, APNY);
                        double a3 = Det(AX, AY, APNX, APNY, APNNX, APNNY);
                        double a4 = Det(APNX, APNY, APNNX, APNNY, APNNNX, APNNNY);
                        double l1 = GetSqrLength(APX - APPX, APY - APPY);
                        double l2 = GetSqrLength(AX - APX, AY - APY);
                        double l3 = GetSqrLength(APNX - AX, APNY - AY);
                        double l4 = GetSqrLength(APNNX - APNX, APNNY - APNY);
                        double l5 = GetSqrLength(APNNNX - APNNX, APNNNY - APNNY);
                        // Each cos value is its turn divided by the lengths of its two sides,
                        // which is the signed sine of the turning angle at that corner; larger
                        // means a sharper left turn.
                        double cos1 = a1 / Math.Sqrt(l1 * l2);
                        double cos2 = a2 / Math.Sqrt(l2 * l3);
                        double cos3 = a3 / Math.Sqrt(l3 * l4);
                        double cos4 = a4 / Math.Sqrt(l4 * l5);

                        if (m_Vertices[vertexAPrev].Edge == NIL)
                        {
                            // A backward move, allowed only when AP carries no edge, needs the far
                            // corner to turn right, or the near corners to turn at least as
                            // sharply as the far ones.
                            if (a4 < 0d || a1 > 0d && cos1 + cos2 >= cos3 + cos4)
                            {
                                // The end moves back only when the corner at AP turns more sharply
                                // than the one at APN and both near turns are left turns.
                                if (cos1 > cos3 && a1 > 0d && a2 > 0d)
                                {
                                    // The edge start moves to AP, with Opposite links updated for
                                    // either rung layout: A facing APN directly, or A facing APNN
                                    // with APN's run retargeted.
                                    if (m_Vertices[vertexA].Opposite == vertexAPN)
                                    {
                                        m_Vertices[vertexA].Edge = NIL;
                                        m_Edges[edge].A = vertexAPrev;
                                        m_Vertices[vertexAPrev].Edge = edge;
                                        m_Vertices[vertexA].Opposite = vertexAPrev;
                                        m_Vertices[vertexAPN].Opposite = vertexAPrev;
                                    }
                                    else if (m_Vertices[vertexA].Opposite == vertexAPNN)
                                    {
                                        m_Vertices[vertexA].Edge = NIL;
                                        m_Edges[edge].A = vertexAPrev;
                                        m_Vertices[vertexAPrev].Edge = edge;
                                        m_Vertices[vertexA].Opposite = vertexAPrev;
                                        ReplaceOppositeLink(vertexAPN, vertexA, vertexAPrev);
                                    }
                                }
                                // continue inside a do-while jumps to its condition. isOptimize is
                                // still false here, so after a backward move, or a rejected one,
                                // this edge is not tried again.
                                continue;
                            }
                        }
                        // Forward move: APN must carry no edge, the corner at APNN must turn more
                        // sharply than at A, and both far turns must be left turns.
                        if (m_Vertices[vertexAPN].Edge == NIL && cos4 > cos2 && a4 > 0d && a3 > 0d)
                        {
                            if (m_Vertices[vertexAPNN].Opposite == vertexA)
                            {
                                m_Vertices[vertexA].Edge = NIL;
                                m_Edges[edge].A = vertexAPN;
                                m_Vertices[vertexAPN].Edge = edge;
                                m_Vertices[vertexAPNN].Opposite = vertexAPN;
                                m_Vertices[vertexAPN].Opposite = vertexAPNN;
                                // A forward move repeats the loop, so the end can keep sliding
                                // forward over several vertices.
                                isOptimize = true;
                            }
                            else if (m_Vertices[vertexAPNN].Opposite == vertexAPrev)
                            {
                                m_Vertices[vertexA].Edge = NIL;
                                m_Edges[edge].A = vertexAPN;
                                m_Vertices[vertexAPN].Edge = edge;
                                m_Vertices[vertexAPNN].Opposite = vertexAPN;
                                m_Vertices[vertexAPN].Opposite = vertexAPNN;
                                m_Vertices[vertexA].Opposite = vertexAPNN;
                                isOptimize = true;
                            }
                        }

                    } while (isOptimize);
                }
            }
        }


        /// <summary>
        /// Выполняет поиск подключенных к главной линии ребер.
        /// </summary>
        /// <returns>Цепь, подключенная к главной линии.</returns>
        private static int FindMainComponent()
        {
            int mainComponent = NIL;
            double minimumComponentLength = 0;

            for (int edge = 0; edge < m_EdgesCount; edge++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();
                // Edge.Next is reused as a visit mark and list link: UNDEFINED means unvisited,
                // NIL ends a list.
                m_Edges[edge].Next = UNDEFINED;
            }

            for (int edge = 0; edge < m_EdgesCount; edge++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();
                // Each unvisited live edge starts a new group. The walk builds the group's list in
                // breadth-first order, appending at the tail (start) while reading from the head
                // (vertex).
                if (m_Edges[edge].Next == UNDEFINED && m_Edges[edge].EdgeType != EdgeTypes.Removed)
                {
                    m_Edges[edge].Next = NIL;
                    double componentLength = 0;

                    int vertex = edge;
                    int start = edge;

                    while (vertex != NIL)
                    {
                        if (m_isTimeLimit) ThrowTimeLimitException();
                        // Strip step: the edge paired through OppositeEdge joins the group, and
                        // the strip's area is added when that edge is first reached.
                        int oppositeEdge = m_Edges[vertex].OppositeEdge;
                        if (m_Edges[oppositeEdge].Next == UNDEFINED)
                        {
                            m_Edges[start].Next = oppositeEdge;
                            m_Edges[oppositeEdge].Next = NIL;
                            start = oppositeEdge;
                            componentLength += m_Edges[vertex].SegmentArea;
                        }
                        // Triangle step: the other sides of the same triangle join the group, and
                        // the triangle's Area is added.
                        if (m_Edges[vertex].EdgeType == EdgeTypes.Triangle)
                        {
                            int triangle = m_Edges[vertex].Adjacent;
                            oppositeEdge = m_Triangles[triangle].EdgeAB;
                            if (m_Edges[oppositeEdge].Next == UNDEFINED)
                            {
                                m_Edges[start].Next = oppositeEdge;
                                m_Edges[oppositeEdge].Next = NIL;
                                start = oppositeEdge;
                            }
                            oppositeEdge = m_Triangles[triangle].EdgeBC;
                            if (m_Edges[oppositeEdge].Next == UNDEFINED)
                            {
                                m_Edges[start].Next = oppositeEdge;
                                m_Edges[oppositeEdge].Next = NIL;
                                start = oppositeEdge;
                            }
                            oppositeEdge = m_Triangles[triangle].EdgeCA;
                            if (m_Edges[oppositeEdge].Next == UNDEFINED)
                            {
                                m_Edges[start].Next = oppositeEdge;
                                m_Edges[oppositeEdge].Next = NIL;
                                start = oppositeEdge;
                            }
                            componentLength += m_Triangles[triangle].Area;
                        }
                        vertex = m_Edges[vertex].Next;
                    }

                    // Ищем главную цепь
                    if (componentLength > minimumComponentLength)
                    {
                        // Keeps the group with the largest accumulated area. The threshold starts
                        // at 0, so a group of zero area is never chosen, and on a tie the earlier
                        // group stays.
                        minimumComponentLength = componentLength;
                        mainComponent = edge;
                    }
                }
            }

            // The returned edge is the head of that group's list.
            return mainComponent;
        }


        /// <summary>
        /// Инициализирует ширину каждого сегмента.
        /// </summary>
        private static void InitWeights()
        {
            double area = 0;
            double weightArea = 0;

            for (int edge = m_EdgesCount - 1; edge >= 0; edge--)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                if (m_Edges[edge].EdgeType != EdgeTypes.Removed)
                {
                    int oppositeEdge = m_Edges[edge].OppositeEdge;
                    // Each strip is handled once, from its lower-index end; the start vertex of
                    // the paired end is where the walk changes side.
                    if (edge <= oppositeEdge)
                    {
                        double centerLineLength = 0;
                        double centerLineArea = 0;

                        int vertexStart = m_Edges[edge].A;
                        int vertexEnd = m_Edges[oppositeEdge].A;

                        int vertex = vertexStart;
                        float x1 = m_Vertices[vertexStart].X;
                        float y1 = m_Vertices[vertexStart].Y;

                        float x2 = x1, y2 = y1;

                        // Walks the ring backward through Prev from the strip's start to the
                        // paired start, then on back to the start, so both long sides are visited
                        // once.
                        vertex = m_Vertices[vertex].Prev;
                        while (vertex != vertexEnd)
                        {
                            if (m_isTimeLimit) ThrowTimeLimitException();

                            float x0 = x2;
                            float y0 = y2;
                            x2 = m_Vertices[vertex].X;
                            y2 = m_Vertices[vertex].Y;
                            // Length is taken only between the two ends. The steps onto vertexEnd
                            // and back onto vertexStart, made in the blocks after each loop, add
                            // area but no length, and those two steps are exactly the strip's two
                            // end edges.
                            centerLineLength += GetLength(x2 - x0, y2 - y0);
                            // −Det(x1, y1, x0, y0, x2, y2) is the doubled signed area of a fan
                            // triangle from the start point, so the total is twice the strip's
                            // area.
                            centerLineArea += -Det(x1, y1, x0, y0, x2, y2);
                            vertex = m_Vertices[vertex].Prev;
                        }

                        {
                            float x0 = x2;
                            float y0 = y2;
                            x2 = m_Vertices[vertex].X;
                            y2 = m_Vertices[vertex].Y;
                            centerLineArea += -Det(x1, y1, x0, y0, x2, y2);
                        }

                        vertex = m_Vertices[vertex].Prev;
                        while (vertex != vertexStart)
                        {
                            if (m_isTimeLimit) ThrowTimeLimitException();

                            float x0 = x2;
                            float y0 = y2;
                            x2 = m_Vertices[vertex].X;
                            y2 = m_Vertices[vertex].Y;
                            centerLineLength += GetLength(x2 - x0, y2 - y0);
                            centerLineArea += -Det(x1, y1, x0, y0, x2, y2);
                            vertex = m_Vertices[vertex].Prev;
                        }

                        {
                            float x0 = x2;
                            float y0 = y2;
                            x2 = m_Vertices[vertex].X;
                            y2 = m_Vertices[vertex].Y;
                            centerLineArea += -Det(x1, y1, x0, y0, x2, y2);
                        }

                        float segmentWidth;
                        if (centerLineLength > 0d)
                        {
                            // Width is the doubled area over the summed length of both long sides.
                            // Example: a 10 × 2 rectangle strip whose ends are the short sides has
                            // doubled area 40 and long sides 10 + 10, giving width 2.
                            segmentWidth = (float)(centerLineArea / centerLineLength);
                        }
                        else
                        {
                            // With no long sides the strip is only its crossing, and the
                            // crossing's length is used as the width.
                            segmentWidth = GetLength(m_Vertices[vertexEnd].X - m_Vertices[vertexStart].X, m_Vertices[vertexEnd].Y - m_Vertices[vertexStart].Y);
                        }

                        m_Edges[edge].SegmentWidth = segmentWidth;
                        m_Edges[oppositeEdge].SegmentWidth = segmentWidth;
                        // SegmentArea is the real area, half the doubled sum, and is stored on
                        // both ends of the strip.
                        m_Edges[edge].SegmentArea = (float)(centerLineArea * 0.5d);
                        m_Edges[oppositeEdge].SegmentArea = (float)(centerLineArea * 0.5d);
                        // area and weightArea collect doubled areas for the area-weighted mean
                        // width below.
                        area += centerLineArea;
                        weightArea += segmentWidth * centerLineArea;
                    }
                }
            }

            if (area != 0d)
            {
                // maximalLineLength is the mean strip width weighted by area; this block is
                // skipped when the total area is zero.
                double maximalLineLength = weightArea / area;

                for (int edge = m_EdgesCount - 1; edge >= 0; edge--)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    // Border edges get extra area so that paths ending on the rectangle border
                    // rank higher: 2 · min(border side length, mean width) · mean width. Example:
                    // mean width 3 and a border side of length 5 add 2 · 3 · 3 = 18.
                    if (m_Edges[edge].EdgeType == EdgeTypes.Border)
                    {
                        int oppositeEdge = m_Edges[edge].OppositeEdge;

                        int vertexStart = m_Edges[edge].A;
                        int vertexEnd = m_Vertices[vertexStart].Next;

                        double borderLineLength = GetLength(m_Vertices[vertexEnd].X - m_Vertices[vertexStart].X, m_Vertices[vertexEnd].Y - m_Vertices[vertexStart].Y);
                        if (borderLineLength > maximalLineLength) borderLineLength = maximalLineLength;

                        float segmentArea = m_Edges[edge].SegmentArea + (float)(borderLineLength * maximalLineLength * 2d);
                        m_Edges[edge].SegmentArea = segmentArea;
                        m_Edges[oppositeEdge].SegmentArea = segmentArea;
                    }
                }
            }

            for (int triangle = m_TrianglesCount - 1; triangle >= 0; triangle--)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                int A = m_Edges[m_Triangles[triangle].EdgeAB].A;
                int B = m_Edges[m_Triangles[triangle].EdgeBC].A;
                int C = m_Edges[m_Triangles[triangle].EdgeCA].A;

                // Triangle area is −Det / 2, the same sign convention as the strip areas.
                m_Triangles[triangle].Area = (float)(-0.5d * Det(m_Vertices[A].X, m_Vertices[A].Y, m_Vertices[B].X, m_Vertices[B].Y, m_Vertices[C].X, m_Vertices[C].Y));
            }
        }


        /// <summary>
        /// Сворачивает треугольник в одно ребро.
        /// </summary>
        /// <param name="edgeAB">Ребро, начинающееся в точке A и заканчивающееся в точке B.</param>
        /// <param name="edgeBC">Ребро, начинающееся в точке B и заканчивающееся в точке C.</param>
        /// <param name="edgeCA">Ребро, начинающееся в точке C и заканчивающееся в точке A.</param>
        private static void CollapseTriangle(int edgeAB, int edgeBC, int edgeCA)
        {
            // Merges a triangle into a single strip: the strips beyond sides AB and BC are joined
            // through it, and side CA is kept as a Separator marking where the third branch left.
            int A = m_Edges[edgeAB].A;
            int B = m_Edges[edgeBC].A;

            int BNext = m_Vertices[B].Next;
            int ANext = m_Vertices[A].Next;

            int oppositeEdgeAB = m_Edges[edgeAB].OppositeEdge;
            int oppositeEdgeBC = m_Edges[edgeBC].OppositeEdge;

            float segmentAreaAB = m_Edges[oppositeEdgeAB].SegmentArea;
            float segmentAreaBC = m_Edges[oppositeEdgeBC].SegmentArea;

            float triangleArea = m_Triangles[m_Edges[edgeCA].Adjacent].Area;

            float segmentWidthAB = m_Edges[oppositeEdgeAB].SegmentWidth;
            float segmentWidthBC = m_Edges[oppositeEdgeBC].SegmentWidth;

            // The triangle's width is its doubled area over the distance from A to BNext, its
            // height over that base.
            float triangleWidth = 2f * triangleArea / GetLength(m_Vertices[A].X - m_Vertices[BNext].X, m_Vertices[A].Y - m_Vertices[BNext].Y);

            float newSegmentArea = segmentAreaAB + segmentAreaBC + triangleArea;

            // The merged width is the area-weighted mean of the three widths. Example: strip areas
            // 10 and 20 with widths 2 and 4, plus a triangle of area 5 and width 1, give (20 + 80
            // + 5) / 35 = 3.
            float newSegmentWidth = (segmentWidthAB * segmentAreaAB + segmentWidthBC * segmentAreaBC + triangleWidth * triangleArea) / newSegmentArea;

            // Both ends of the merged strip carry the same area and width, as InitWeights sets
            // them.
            m_Edges[oppositeEdgeAB].SegmentArea = newSegmentArea;
            m_Edges[oppositeEdgeBC].SegmentArea = newSegmentArea;
            m_Edges[oppositeEdgeAB].SegmentWidth = newSegmentWidth;
            m_Edges[oppositeEdgeBC].SegmentWidth = newSegmentWidth;

            // The far ends of the two strips now pair with each other directly.
            CreateSegment(oppositeEdgeAB, oppositeEdgeBC);

            RemoveEdge(edgeAB);
            RemoveEdge(edgeBC);

            // B leaves the ring and A is linked to BNext, closing the ring across the triangle.
            RemovePrevVertex(B, ANext, false);
            ConnectVertices(A, BNext);

            // CA becomes a Separator whose Adjacent holds vertex A rather than a triangle;
            // BuildBorderLines reads that vertex to start a Corc edge there.
            ChangeEdgeType(edgeCA, A, EdgeTypes.Separator);

            // Vertices that faced B now face ANext, and ANext takes over B's opposite.
            ReplaceOppositeLink(BNext, B, ANext);
            m_Vertices[ANext].Opposite = m_Vertices[B].Opposite;
        }


        /// <summary>
        /// Ищет ребро цепи, от которого должен начинаться обход.
        /// </summary>
        /// <param name="edgesListHead">Голова списка ребер цепи.</param>
        /// <returns>Индекс начального ребра.</returns>
        private static int FindInitialEdge(int edgesListHead)
        {
            int edge = edgesListHead;
            while (edge != NIL)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // The first edge that is not a triangle side, such as a strip end, border or
                // separator, is where a path search can start. If every edge is a triangle side
                // the head is returned, so NIL comes back only for an empty list.
                if (m_Edges[edge].EdgeType != EdgeTypes.Triangle) return edge;
                edge = m_Edges[edge].Next;
            }

            return edgesListHead;
        }


        /// <summary>
        /// Разрывает циклы, образуемые ребрами, бывшими ранее смежными треугольникам, пока это возможно.
        /// </summary>
        /// <param name="startEdge">Ребро, от которого начинать обход.</param>
        private static void BreakCycles(int startEdge)
        {
            bool isFirstTriangle = false;

            // If the start is itself a triangle side, that triangle is marked as on the path with
            // its To bits set to the start side, so a cycle back to it can be recognized.
            if (m_Edges[startEdge].EdgeType == EdgeTypes.Triangle)
            {
                int triangle = m_Edges[startEdge].Adjacent;
                if (startEdge == m_Triangles[triangle].EdgeAB)
                {
                    m_Triangles[triangle].State = TriangleStates.ToAB;
                }
                else if (startEdge == m_Triangles[triangle].EdgeBC)
                {
                    m_Triangles[triangle].State = TriangleStates.ToBC;
                }
                else
                {
                    m_Triangles[triangle].State = TriangleStates.ToCA;
                }
                isFirstTriangle = true;
            }

            // Depth-first search: the stack holds the path as the edges taken, and TriangleStates
            // marks triangles on the path. The masks pack the entry side in bits 0–1 (From), the
            // side being explored in bits 2–3 (To) and a pending second exit in bits 4–5 (ThenTo);
            // for example FromABToBCThenToCA = 0x39 = 0x30 | 0x08 | 0x01.
            Stack.Clear();
            Stack.Push(startEdge);
            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                int pathSegment = Stack.Peek();
                int oppositeEdge = m_Edges[pathSegment].OppositeEdge;

                // Crossing the strip reached a triangle.
                if (m_Edges[oppositeEdge].EdgeType == EdgeTypes.Triangle)
                {
                    int triangle = m_Edges[oppositeEdge].Adjacent;
                    // That triangle is already on the path, so the strips form a cycle.
                    if (m_Triangles[triangle].State != TriangleStates.None)
                    {
                        int soughtEdge;
                        // The To bits name the side through which the path left this triangle;
                        // 0x39 masked with To (0x0C) gives 0x08, ToBC. The path is unwound back to
                        // that side.
                        if ((m_Triangles[triangle].State & TriangleStates.To) == TriangleStates.ToAB)
                        {
                            soughtEdge = m_Triangles[triangle].EdgeAB;
                        }
                        else if ((m_Triangles[triangle].State & TriangleStates.To) == TriangleStates.ToBC)
                        {
                            soughtEdge = m_Triangles[triangle].EdgeBC;
                        }
                        else
                        {
                            soughtEdge = m_Triangles[triangle].EdgeCA;
                        }

                        // While unwinding, the narrowest strip on the cycle is tracked by
                        // SegmentWidth.
                        int minimumEdge = pathSegment;
                        float minimumWidth = m_Edges[minimumEdge].SegmentWidth;

                        do
                        {
                            if (m_isTimeLimit) ThrowTimeLimitException();

                            pathSegment = Stack.Pop();
                            // Triangles on the unwound part are marked unvisited again.
                            m_Triangles[m_Edges[pathSegment].Adjacent].State = TriangleStates.None;
                            if (m_Edges[pathSegment].SegmentWidth < minimumWidth)
                            {
                                minimumEdge = pathSegment;
                                minimumWidth = m_Edges[minimumEdge].SegmentWidth;
                            }
                        } while (pathSegment != soughtEdge);

                        // One more edge is popped so the walk resumes from just before the cycle;
                        // the stack may already be empty when the cycle closed at the start.
                        if (!Stack.IsEmpty) pathSegment = Stack.Pop();

                        triangle = m_Edges[minimumEdge].Adjacent;
                        int edgeAB = m_Triangles[triangle].EdgeAB;
                        int edgeBC = m_Triangles[triangle].EdgeBC;
                        int edgeCA = m_Triangles[triangle].EdgeCA;
                        // The triangle behind the narrowest strip is collapsed so that this
                        // strip's edge becomes its Separator side, cutting the cycle at its
                        // thinnest point, and then the triangle record is swap-removed.
                        if (minimumEdge == edgeAB)
                        {
                            CollapseTriangle(edgeBC, edgeCA, edgeAB);
                        }
                        else if (minimumEdge == edgeBC)
                        {
                            CollapseTriangle(edgeCA, edgeAB, edgeBC);
                        }
                        else
                        {
                            CollapseTriangle(edgeAB, edgeBC, edgeCA);
                        }
                        RemoveTriangle(triangle);

                        if (isFirstTriangle)
                        {
                            // When the walk started inside a triangle, the whole remaining path is
                            // cleared and the walk restarts from the narrowest edge.
                            m_Triangles[m_Edges[pathSegment].Adjacent].State = TriangleStates.None;
                            while (!Stack.IsEmpty)
                            {
                                if (m_isTimeLimit) ThrowTimeLimitException();

                                pathSegment = Stack.Pop();
                                m_Triangles[m_Edges[pathSegment].Adjacent].State = TriangleStates.None;
                            }
                            Stack.Push(minimumEdge);
                            isFirstTriangle = false;
                        }
                        else
                        {
                            // Otherwise the walk resumes from the popped edge.
                            Stack.Push(pathSegment);
                        }
                    }
                    else
                    {
                        // New triangle: the entry side is recorded and the first exit pushed, with
                        // the second exit kept in the ThenTo bits. Entry AB explores BC then CA,
                        // entry BC explores AB then CA, entry CA explores AB then BC.
                        int edgeAB = m_Triangles[triangle].EdgeAB;
                        int edgeBC = m_Triangles[triangle].EdgeBC;
                        if (oppositeEdge == edgeAB)
                        {
                            m_Triangles[triangle].State = TriangleStates.FromABToBCThenToCA;
                            Stack.Push(edgeBC);
                        }
                        else if (oppositeEdge == edgeBC)
                        {
                            m_Triangles[triangle].State = TriangleStates.FromBCToABThenToCA;
                            Stack.Push(edgeAB);
                        }
                        else
                        {
                            m_Triangles[triangle].State = TriangleStates.FromCAToABThenToBC;
                            Stack.Push(edgeAB);
                        }
                    }
                }
                else
                {
                    // A strip end was reached: backtrack by popping edges until a triangle with a
                    // pending second exit is found; triangles with no exits left are unmarked on
                    // the way.
                    bool isResumed = false;
                    while (true)
                    {
                        if (m_isTimeLimit) ThrowTimeLimitException();

                        pathSegment = Stack.Pop();
                        // An empty stack after popping means the start edge itself was popped and
                        // the search is over.
                        if (Stack.IsEmpty) break;

                        int triangle = m_Edges[pathSegment].Adjacent;
                        TriangleStates state = m_Triangles[triangle].State;
                        switch (state)
                        {
                            // The pending exit is pushed and the state drops its ThenTo bits; for
                            // example 0x39 becomes FromABToCA = 0x0D, whose To bits now name CA.
                            case TriangleStates.FromABToBCThenToCA:
                                Stack.Push(m_Triangles[triangle].EdgeCA);
                                m_Triangles[triangle].State = TriangleStates.FromABToCA;
                                isResumed = true;
                                break;

                            case TriangleStates.FromBCToABThenToCA:
                                Stack.Push(m_Triangles[triangle].EdgeCA);
                                m_Triangles[triangle].State = TriangleStates.FromBCToCA;
                                isResumed = true;
                                break;

                            case TriangleStates.FromCAToABThenToBC:
                                Stack.Push(m_Triangles[triangle].EdgeBC);
                                m_Triangles[triangle].State = TriangleStates.FromCAToBC;
                                isResumed = true;
                                break;

                            default:
                                m_Triangles[triangle].State = TriangleStates.None;
                                break;
                        }
                        if (isResumed) break;
                    }
                    if (!isResumed) break;
                }
            }

            // Clears the mark placed on the starting triangle.
            if (isFirstTriangle)
            {
                int triangle = m_Edges[startEdge].Adjacent;
                m_Triangles[triangle].State = TriangleStates.None;
            }
        }


        /// <summary>
        /// Склеивает полосы цепи, ограниченной заданными ребрами.
        /// </summary>
        /// <param name="startEdge">Начальное ребро.</param>
        /// <param name="endEdge">Конечное ребро.</param>
        private static void JoinPathSegments(int startEdge, int endEdge)
        {
            // The same depth-first walk as BreakCycles, without cycle handling, looking for the
            // path from startEdge to endEdge.
            Stack.Clear();
            Stack.Push(startEdge);
            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                int pathSegment = Stack.Peek();
                int oppositeEdge = m_Edges[pathSegment].OppositeEdge;

                if (m_Edges[oppositeEdge].EdgeType == EdgeTypes.Triangle)
                {
                    int triangle = m_Edges[oppositeEdge].Adjacent;
                    int edgeAB = m_Triangles[triangle].EdgeAB;
                    int edgeBC = m_Triangles[triangle].EdgeBC;
                    if (oppositeEdge == edgeAB)
                    {
                        m_Triangles[triangle].State = TriangleStates.FromABToBCThenToCA;
                        Stack.Push(edgeBC);
                    }
                    else if (oppositeEdge == edgeBC)
                    {
                        m_Triangles[triangle].State = TriangleStates.FromBCToABThenToCA;
                        Stack.Push(edgeAB);
                    }
                    else
                    {
                        m_Triangles[triangle].State = TriangleStates.FromCAToABThenToBC;
                        Stack.Push(edgeAB);
                    }
                }
                else
                {
                    // The target end is reached, and the stack now holds exactly the path.
                    if (oppositeEdge == endEdge)
                    {
                        while (true)
                        {
                            if (m_isTimeLimit) ThrowTimeLimitException();

                            // Unwinds the path and collapses each triangle on it so that its entry
                            // and exit sides are joined; afterwards startEdge and endEdge bound a
                            // single strip.
                            pathSegment = Stack.Pop();
                            if (Stack.IsEmpty) break;

                            oppositeEdge = m_Edges[pathSegment].OppositeEdge;
                            int triangle = m_Edges[pathSegment].Adjacent;
                            int edgeAB = m_Triangles[triangle].EdgeAB;
                            int edgeBC = m_Triangles[triangle].EdgeBC;
                            int edgeCA = m_Triangles[triangle].EdgeCA;
                            switch (m_Triangles[triangle].State)
                            {
                                // The first two arguments are the two path sides, entry and exit
                                // in either order; the third is the side off the path, which
                                // becomes a Separator.
                                case TriangleStates.FromABToBCThenToCA: CollapseTriangle(edgeAB, edgeBC, edgeCA); break;
                                case TriangleStates.FromBCToABThenToCA: CollapseTriangle(edgeAB, edgeBC, edgeCA); break;
                                case TriangleStates.FromCAToABThenToBC: CollapseTriangle(edgeCA, edgeAB, edgeBC); break;
                                case TriangleStates.FromABToCA: CollapseTriangle(edgeCA, edgeAB, edgeBC); break;
                                case TriangleStates.FromBCToCA: CollapseTriangle(edgeBC, edgeCA, edgeAB); break;
                                case TriangleStates.FromCAToBC: CollapseTriangle(edgeBC, edgeCA, edgeAB); break;
                                // Any other state means a popped edge's triangle was not on the
                                // path.
                                default: throw new Exception("Ошибка объединения полос");
                            }
                            // Later lookups go through the edges' Adjacent values, which
                            // RemoveTriangle updates for the triangle it moves.
                            RemoveTriangle(triangle);
                        }
                        break;
                    }
                    else
                    {
                        // A dead end other than the target: backtrack as in BreakCycles.
                        bool isResumed = false;
                        while (true)
                        {
                            if (m_isTimeLimit) ThrowTimeLimitException();

                            pathSegment = Stack.Pop();
                            if (Stack.IsEmpty) break;

                            int triangle = m_Edges[pathSegment].Adjacent;
                            TriangleStates state = m_Triangles[triangle].State;
                            switch (state)
                            {
                                case TriangleStates.FromABToBCThenToCA:
                                    Stack.Push(m_Triangles[triangle].EdgeCA);
                                    m_Triangles[triangle].State = TriangleStates.FromABToCA;
                                    isResumed = true;
                                    break;

                                case TriangleStates.FromBCToABThenToCA:
                                    Stack.Push(m_Triangles[triangle].EdgeCA);
                                    m_Triangles[triangle].State = TriangleStates.FromBCToCA;
                                    isResumed = true;
                                    break;

                                case TriangleStates.FromCAToABThenToBC:
                                    Stack.Push(m_Triangles[triangle].EdgeBC);
                                    m_Triangles[triangle].State = TriangleStates.FromCAToBC;
                                    isResumed = true;
                                    break;

                                default:
                                    m_Triangles[triangle].State = TriangleStates.None;
                                    break;
                            }
                            if (isResumed) break;
                        }
                        if (!isResumed) break;
                    }
                }
            }
        }


        /// <summary>
        /// Выполняет поиск конечного ребра обхода цепи.
        /// </summary>
        /// <param name="startEdge">Начальное ребро.</param>
        /// <param name="bestLeftBorderEdge">Ребро, лежащее на левой границе, наименее удаленное от начального ребра.</param>
        /// <param name="bestLeftBorderArea">Площадь, ограниченная рассматриваемой ветвью, включающей ребро, лежащее на левой границе, наименее удаленное от начального ребра.</param>
        /// <param name="bestTopBorderEdge">Ребро, лежащее на верхней границе, наименее удаленное от начального ребра.</param>
        /// <param name="bestTopBorderArea">Площадь, ограниченная рассматриваемой ветвью, включающей ребро, лежащее на верхней границе, наименее удаленное от начального ребра.</param>
        /// <param name="bestRightBorderEdge">Ребро, лежащее на правой границе, наименее удаленное от начального ребра.</param>
        /// <param name="bestRightBorderArea">Площадь, ограниченная рассматриваемой ветвью, включающей ребро, лежащее на правой границе, наименее удаленное от начального ребра.</param>
        /// <param name="bestBottomBorderEdge">Ребро, лежащее на нижней границе, наименее удаленное от начального ребра.</param>
        /// <param name="bestBottomBorderArea">Площадь, ограниченная рассматриваемой ветвью, включающей ребро, лежащее на нижней границе, наименее удаленное от начального ребра.</param>
        /// <param name="bestDeadlockEdge">Ребро, лежащее на ветви тупика, наименее удаленное от начального ребра.</param>
        /// <param name="bestDeadlockArea">Площадь, ограниченная рассматриваемой ветвью, включающей ребро, лежащее на ветви тупика, наименее удаленное от начального ребра.</param>
        /// <param name="bestSeparatorEdge">Разделяющее срединную линию ребро, наименее удаленное от начального ребра.</param>
        /// <param name="bestSeparatorArea">Площадь, ограниченная рассматриваемой ветвью, включающей разделяющее срединную линию ребро, наименее удаленное от начального ребра.</param>
        private static void FindBestEndEdge(int startEdge, out int bestLeftBorderEdge, out float bestLeftBorderArea, out int bestTopBorderEdge, out float bestTopBorderArea, out int bestRightBorderEdge, out float bestRightBorderArea, out int bestBottomBorderEdge, out float bestBottomBorderArea, out int bestDeadlockEdge, out float bestDeadlockArea, out int bestSeparatorEdge, out float bestSeparatorArea)
        {
            // UNDEFINED marks a category with no end found yet, and every area starts at 0.
            bestLeftBorderEdge = UNDEFINED;
            bestTopBorderEdge = UNDEFINED;
            bestRightBorderEdge = UNDEFINED;
            bestBottomBorderEdge = UNDEFINED;
            bestDeadlockEdge = UNDEFINED;
            bestSeparatorEdge = UNDEFINED;

            bestLeftBorderArea = 0f;
            bestTopBorderArea = 0f;
            bestRightBorderArea = 0f;
            bestBottomBorderArea = 0f;
            bestDeadlockArea = 0f;
            bestSeparatorArea = 0f;

            // The start edge is recorded in its own category with area 0, so it stays the result
            // there only if no end in that category has positive area.
            if (m_Edges[startEdge].EdgeType == EdgeTypes.Border)
            {
                int A = m_Edges[startEdge].A;
                float AX = m_Vertices[A].X;
                float AY = m_Vertices[A].Y;

                // Border ends are classified by the edge's start vertex, and each corner belongs
                // to one side: top-left to top, top-right to right, bottom-right to bottom,
                // bottom-left to left. A vertex that matches no side records nothing.
                if (AX == m_LeftBorder && AY != m_TopBorder)
                {
                    bestLeftBorderArea = 0f;
                    bestLeftBorderEdge = startEdge;
                }
                else if (AY == m_TopBorder && AX != m_RightBorder)
                {
                    bestTopBorderArea = 0f;
                    bestTopBorderEdge = startEdge;
                }
                else if (AX == m_RightBorder && AY != m_BottomBorder)
                {
                    bestRightBorderArea = 0f;
                    bestRightBorderEdge = startEdge;
                }
                else if (AY == m_BottomBorder && AX != m_LeftBorder)
                {
                    bestBottomBorderArea = 0f;
                    bestBottomBorderEdge = startEdge;
                }
            }
            else if (m_Edges[startEdge].EdgeType == EdgeTypes.Separator)
            {
                bestSeparatorArea = 0f;
                bestSeparatorEdge = startEdge;
            }
            else
            {
                bestDeadlockArea = 0f;
                bestDeadlockEdge = startEdge;
            }

            // area is the total area of the strips and triangles on the current path; it grows
            // when descending and shrinks when backtracking.
            float area = 0f;

            Stack.Clear();
            Stack.Push(startEdge);
            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                int pathSegment = Stack.Peek();
                int oppositeEdge = m_Edges[pathSegment].OppositeEdge;

                // Each pushed edge reaches the top of the stack once, so each strip on the path
                // adds its area once.
                area += m_Edges[pathSegment].SegmentArea;
                if (m_Edges[oppositeEdge].EdgeType == EdgeTypes.Triangle)
                {
                    int triangle = m_Edges[oppositeEdge].Adjacent;
                    // Entering a triangle adds its area; the area is subtracted only when the
                    // triangle's last exit is done.
                    area += m_Triangles[triangle].Area;
                    int edgeAB = m_Triangles[triangle].EdgeAB;
                    int edgeBC = m_Triangles[triangle].EdgeBC;
                    if (oppositeEdge == edgeAB)
                    {
                        m_Triangles[triangle].State = TriangleStates.FromABToBCThenToCA;
                        Stack.Push(edgeBC);
                    }
                    else if (oppositeEdge == edgeBC)
                    {
                        m_Triangles[triangle].State = TriangleStates.FromBCToABThenToCA;
                        Stack.Push(edgeAB);
                    }
                    else
                    {
                        m_Triangles[triangle].State = TriangleStates.FromCAToABThenToBC;
                        Stack.Push(edgeAB);
                    }
                }
                else
                {
                    // A path end: the accumulated area is compared with the best so far in the
                    // end's category.
                    if (m_Edges[oppositeEdge].EdgeType == EdgeTypes.Border)
                    {
                        int A = m_Edges[oppositeEdge].A;
                        float AX = m_Vertices[A].X;
                        float AY = m_Vertices[A].Y;

                        if (AX == m_LeftBorder && AY != m_TopBorder)
                        {
                            if (area > bestLeftBorderArea)
                            {
                                bestLeftBorderArea = area;
                                bestLeftBorderEdge = oppositeEdge;
                            }
                        }
                        else if (AY == m_TopBorder && AX != m_RightBorder)
                        {
                            if (area > bestTopBorderArea)
                            {
                                bestTopBorderArea = area;
                                bestTopBorderEdge = oppositeEdge;
                            }
                        }
                        else if (AX == m_RightBorder && AY != m_BottomBorder)
                        {
                            if (area > bestRightBorderArea)
                            {
                                bestRightBorderArea = area;
                                bestRightBorderEdge = oppositeEdge;
                            }
                        }
                        else if (AY == m_BottomBorder && AX != m_LeftBorder)
                        {
                            if (area > bestBottomBorderArea)
                            {
                                bestBottomBorderArea = area;
                                bestBottomBorderEdge = oppositeEdge;
                            }
                        }
                    }
                    else if (m_Edges[oppositeEdge].EdgeType == EdgeTypes.Separator)
                    {
                        if (area > bestSeparatorArea)
                        {
                            bestSeparatorArea = area;
                            bestSeparatorEdge = oppositeEdge;
                        }
                    }
                    else
                    {
                        // Any other end type, including Deadlock and Break, counts as a dead end.
                        if (area > bestDeadlockArea)
                        {
                            bestDeadlockArea = area;
                            bestDeadlockEdge = oppositeEdge;
                        }
                    }

                    bool isResumed = false;
                    while (true)
                    {
                        if (m_isTimeLimit) ThrowTimeLimitException();

                        pathSegment = Stack.Pop();
                        if (Stack.IsEmpty) break;

                        int triangle = m_Edges[pathSegment].Adjacent;

                        // Backtracking removes the popped strip's area.
                        area -= m_Edges[pathSegment].SegmentArea;
                        TriangleStates state = m_Triangles[triangle].State;
                        switch (state)
                        {
                            case TriangleStates.FromABToBCThenToCA:
                                Stack.Push(m_Triangles[triangle].EdgeCA);
                                m_Triangles[triangle].State = TriangleStates.FromABToCA;
                                isResumed = true;
                                break;

                            case TriangleStates.FromBCToABThenToCA:
                                Stack.Push(m_Triangles[triangle].EdgeCA);
                                m_Triangles[triangle].State = TriangleStates.FromBCToCA;
                                isResumed = true;
                                break;

                            case TriangleStates.FromCAToABThenToBC:
                                Stack.Push(m_Triangles[triangle].EdgeBC);
                                m_Triangles[triangle].State = TriangleStates.FromCAToBC;
                                isResumed = true;
                                break;

                            default:
                                // The triangle has no exits left, so its area leaves the path
                                // total.
                                area -= m_Triangles[triangle].Area;
                                m_Triangles[triangle].State = TriangleStates.None;
                                break;
                        }
                        if (isResumed) break;
                    }
                    if (!isResumed) break;
                }
            }
        }


        /// <summary>
        /// Наводит максимальный круг между заданными вершинами.
        /// </summary>
        /// <param name="S">Вершина-начало ребра.</param>
        /// <param name="E">Вершина-конец ребра.</param>
        /// <param name="CX">X-координата центра круга.</param>
        /// <param name="CY">Y-координата центра круга.</param>
        /// <param name="rad">Радиус круга.</param>
        private static void MaximizeCircle(int S, int E, out float CX, out float CY, out float rad)
        {
            // Finds a circle centred on the crossing S→E that touches both sides of the strip as
            // evenly as possible; its centre is the median point for that crossing and its radius
            // the half-width there.
            float SX = m_Vertices[S].X;
            float SY = m_Vertices[S].Y;

            float EX = m_Vertices[E].X;
            float EY = m_Vertices[E].Y;

            float dx = EX - SX;
            float dy = EY - SY;

            double dd = dx * dx + dy * dy;
            // Zero-length crossing: the centre is S itself with radius 0.
            if (dd == 0d)
            {
                CX = SX;
                CY = SY;
                rad = 0f;
                return;
            }

            // (dx, dy) becomes the unit direction of S→E.
            float d = (float)Math.Sqrt(dd);
            dx /= d;
            dy /= d;

            // The starting circle is centred at the midpoint with radius half the crossing. maxrad
            // is the centre's distance from S along the crossing, and maxradsqr caps all distances
            // measured below.
            double maxradsqr = dd * 0.25f;
            float maxrad = d * 0.5f;

            CX = SX + dx * maxrad;
            CY = SY + dy * maxrad;

            // MS..ME and MP..MN bound the parts of the ring that may come within that radius; they
            // start at the crossing and are widened below.
            int MS = S;
            int ME = E;
            int MP = S;
            int MN = E;

            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // MS > ME
                if (MS == m_Vertices[ME].Next) break;
                // Steps outward like the rung walk: MS moves back when ME faces it, otherwise ME
                // moves forward. Widening stops when the two meet or the next rung MS–ME lies
                // entirely outside the starting circle.
                if (ME == m_Vertices[MS].Opposite) MS = m_Vertices[MS].Prev;
                else ME = m_Vertices[ME].Next;

                float MSX = m_Vertices[MS].X;
                float MSY = m_Vertices[MS].Y;
                float MEX = m_Vertices[ME].X;
                float MEY = m_Vertices[ME].Y;
                // Distance from the centre to segment MS–ME: to MS if the foot of the
                // perpendicular falls before MS, to ME if after ME, otherwise the perpendicular
                // distance, compared squared as Det² against maxradsqr · length².
                if ((MEX - MSX) * (MSX - CX) + (MEY - MSY) * (MSY - CY) >= 0f)
                {
                    if (GetSqrLength(MSX - CX, MSY - CY) >= maxradsqr) break;
                }
                else if ((MSX - MEX) * (MEX - CX) + (MSY - MEY) * (MEY - CY) >= 0f)
                {
                    if (GetSqrLength(MEX - CX, MEY - CY) >= maxradsqr) break;
                }
                else
                {
                    double DetA = Det(MSX, MSY, CX, CY, MEX, MEY);
                    double radsqr = GetSqrLength(MEX - MSX, MEY - MSY);
                    if (DetA * DetA >= maxradsqr * radsqr) break;
                }
            }


            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // N > P
                if (MN == m_Vertices[MP].Next) break;
                // Same widening in the other direction around the ring, with MP moving forward and
                // MN back.
                if (MP == m_Vertices[MN].Opposite) MN = m_Vertices[MN].Prev;
                else MP = m_Vertices[MP].Next;

                float NX = m_Vertices[MN].X;
                float NY = m_Vertices[MN].Y;
                float PX = m_Vertices[MP].X;
                float PY = m_Vertices[MP].Y;
                if ((PX - NX) * (NX - CX) + (PY - NY) * (NY - CY) >= 0f)
                {
                    if (GetSqrLength(NX - CX, NY - CY) >= maxradsqr) break;
                }
                else if ((NX - PX) * (PX - CX) + (NY - PY) * (PY - CY) >= 0f)
                {
                    if (GetSqrLength(PX - CX, PY - CY) >= maxradsqr) break;
                }
                else
                {
                    double DetO = Det(NX, NY, CX, CY, PX, PY);
                    double radsqr = GetSqrLength(PX - NX, PY - NY);
                    if (DetO * DetO >= maxradsqr * radsqr) break;
                }
            }

            double sumsqr = 0d;
            double difsqr = 0d;

            float prevdif = 0f;
            float nowdif = 0f;
            do
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // Each iteration places the centre at maxrad along the crossing, measures the
                // nearest distance to the first window (sumsqr, MS through MP) and to the second
                // (difsqr, MN through ME), each capped at maxradsqr, then shifts the centre toward
                // the farther side.
                CX = SX + dx * maxrad;
                CY = SY + dy * maxrad;

                sumsqr = maxradsqr;

                {
                    int vertex = MS;
                    float vertexX = m_Vertices[MS].X;
                    float vertexY = m_Vertices[MS].Y;
                    // The first vertex is measured directly; each following segment is tested by
                    // its end vertex and, when the foot of the perpendicular falls inside it, by
                    // the perpendicular distance.
                    if (GetSqrLength(vertexX - CX, vertexY - CY) < sumsqr) sumsqr = GetSqrLength(vertexX - CX, vertexY - CY);
                    while (vertex != MP)
                    {
                        if (m_isTimeLimit) ThrowTimeLimitException();

                        vertex = m_Vertices[vertex].Next;
                        float vertex2X = vertexX;
                        float vertex2Y = vertexY;
                        vertexX = m_Vertices[vertex].X;
                        vertexY = m_Vertices[vertex].Y;
                        double vertexCsqr = GetSqrLength(vertexX - CX, vertexY - CY);
                        if (vertexCsqr < sumsqr) sumsqr = vertexCsqr;
                        if ((vertexX - vertex2X) * (vertex2X - CX) + (vertexY - vertex2Y) * (vertex2Y - CY) >= 0f) continue;
                        if ((vertex2X - vertexX) * (vertexX - CX) + (vertex2Y - vertexY) * (vertexY - CY) >= 0f) continue;
                        {
                            double vertexDetO = Det(vertex2X, vertex2Y, CX, CY, vertexX, vertexY);
                            vertexCsqr = GetSqrLength(vertexX - vertex2X, vertexY - vertex2Y);
                            // Squared perpendicular distance Det² / length², taken only if it does
                            // not exceed the current minimum.
                            if (vertexDetO * vertexDetO <= sumsqr * vertexCsqr) sumsqr = vertexDetO * vertexDetO / vertexCsqr;
                        }
                    }
                }

                difsqr = maxradsqr;

                {
                    int vertex = MN;
                    float vertexX = m_Vertices[MN].X;
                    float vertexY = m_Vertices[MN].Y;
                    if (GetSqrLength(vertexX - CX, vertexY - CY) < difsqr) difsqr = GetSqrLength(vertexX - CX, vertexY - CY);
                    while (vertex != ME)
                    {
                        if (m_isTimeLimit) ThrowTimeLimitException();

                        vertex = m_Vertices[vertex].Next;
                        float vertex2X = vertexX;
                        float vertex2Y = vertexY;
                        vertexX = m_Vertices[vertex].X;
                        vertexY = m_Vertices[vertex].Y;
                        double vertexCsqr = GetSqrLength(vertexX - CX, vertexY - CY);
                        if (vertexCsqr < difsqr) difsqr = vertexCsqr;
                        if ((vertexX - vertex2X) * (vertex2X - CX) + (vertexY - vertex2Y) * (vertex2Y - CY) >= 0f) continue;
                        if ((vertex2X - vertexX) * (vertexX - CX) + (vertex2Y - vertexY) * (vertexY - CY) >= 0f) continue;
                        {
                            double vertexDetO = Det(vertex2X, vertex2Y, CX, CY, vertexX, vertexY);
                            vertexCsqr = GetSqrLength(vertexX - vertex2X, vertexY - vertex2Y);
                            if (vertexDetO * vertexDetO <= difsqr * vertexCsqr) difsqr = vertexDetO * vertexDetO / vertexCsqr;
                        }
                    }
                }

                prevdif = (float)Math.Sqrt(sumsqr);
                nowdif = (float)Math.Sqrt(difsqr);
                // Moves the centre by 0.45 of the difference (half of it times
                // MAXIMIZE_CIRCLE_ITERATION 0.9) toward the farther window. Example: distances 3
                // and 5 shift the centre 0.9 toward E, and the loop repeats because they differ by
                // more than MAXIMIZE_CIRCLE_DELTA (1.0, in coordinate units).
                maxrad += (nowdif - prevdif) * 0.5f * MAXIMIZE_CIRCLE_ITERATION;

            } while (Math.Abs(nowdif - prevdif) > MAXIMIZE_CIRCLE_DELTA);

            // The final centre uses the last adjusted maxrad, while the radius is the mean of the
            // two distances measured just before that adjustment.
            CX = SX + dx * maxrad;
            CY = SY + dy * maxrad;
            rad = (prevdif + nowdif) * 0.5f;
        }


        /// <summary>
        /// Создает массив треугольников.
        /// </summary>
        /// <returns>Массив треугольников.</returns>
        private static PointF[,] BuildTrianglesArray()
        {
            int count = 0;

            // Counting pass: the explicit triangles plus, for each strip, the number of triangles
            // its ring will be cut into.
            count += m_TrianglesCount;
            for (int edge = m_EdgesCount - 1; edge >= 0; edge--)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                if (m_Edges[edge].EdgeType == EdgeTypes.Removed) continue;
                // Each strip is counted once, from the end with the larger index; Removed edges
                // are skipped.
                if (edge < m_Edges[edge].OppositeEdge) continue;

                int start = m_Edges[edge].A;
                int now = start;
                do
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    count++;
                    now = m_Vertices[now].Next;
                } while (now != start);
                // A ring of n vertices yields n − 2 triangles and a two-vertex empty strip yields
                // none. Example: 6 vertices give 4.
                count -= 2;
            }

            // Rows are triangles, columns their three corners.
            PointF[,] triangles = new PointF[count, 3];

            count = 0;
            // Explicit triangles come first, with corners taken from the start vertices of their
            // sides.
            for (int triangle = 0; triangle < m_TrianglesCount; triangle++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                int edgeAB = m_Triangles[triangle].EdgeAB;
                int edgeBC = m_Triangles[triangle].EdgeBC;
                int edgeCA = m_Triangles[triangle].EdgeCA;


                int vertexA = m_Edges[edgeAB].A;
                int vertexB = m_Edges[edgeBC].A;
                int vertexC = m_Edges[edgeCA].A;


                triangles[count, 0] = new PointF(m_Vertices[vertexA].X, m_Vertices[vertexA].Y);
                triangles[count, 1] = new PointF(m_Vertices[vertexB].X, m_Vertices[vertexB].Y);
                triangles[count, 2] = new PointF(m_Vertices[vertexC].X, m_Vertices[vertexC].Y);
                count++;
            }

            for (int edge = m_EdgesCount - 1; edge >= 0; edge--)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                if (m_Edges[edge].EdgeType == EdgeTypes.Removed) continue;
                if (edge < m_Edges[edge].OppositeEdge) continue;

                int start = m_Edges[edge].A;
                int now = m_Vertices[start].Next;
                // Two-vertex rings produce nothing, matching the count above.
                if (m_Vertices[now].Next == start) continue;

                do
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    // Zig-zag: when now has reached the vertex facing start, the triangle uses
                    // start's predecessor and start steps back; otherwise it uses now's successor
                    // and now steps forward. Following the rungs this way makes each triangle span
                    // both sides of the strip.
                    if (now == m_Vertices[start].Opposite)
                    {
                        int newPrev = m_Vertices[start].Prev;
                        triangles[count, 0] = new PointF(m_Vertices[start].X, m_Vertices[start].Y);
                        triangles[count, 1] = new PointF(m_Vertices[now].X, m_Vertices[now].Y);
                        triangles[count, 2] = new PointF(m_Vertices[newPrev].X, m_Vertices[newPrev].Y);
                        count++;
                        start = newPrev;
                    }
                    else
                    {
                        int newNext = m_Vertices[now].Next;
                        triangles[count, 0] = new PointF(m_Vertices[start].X, m_Vertices[start].Y);
                        triangles[count, 1] = new PointF(m_Vertices[now].X, m_Vertices[now].Y);
                        triangles[count, 2] = new PointF(m_Vertices[newNext].X, m_Vertices[newNext].Y);
                        count++;
                        now = newNext;
                    }
                }
                while (m_Vertices[now].Next != start);
            }

            // Both passes must agree; a mismatch means the structure was inconsistent, and an
            // exception is thrown instead of returning a partly filled array.
            if (count != triangles.GetLength(0)) throw new Exception("Ошибка треангуляции");
            return triangles;
        }


        /// <summary>
        /// Выполняет построение и объединение разветвлений.
        /// </summary>
        private static void BuildForks()
        {
            // Each triangle becomes a cycle of three Fork edges, AB → BC → CA → AB through
            // Adjacent, which from here on holds the next edge of the fork instead of a triangle
            // index.
            for (int triangle = 0; triangle < m_TrianglesCount; triangle++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                int edgeAB = m_Triangles[triangle].EdgeAB;
                int edgeBC = m_Triangles[triangle].EdgeBC;
                int edgeCA = m_Triangles[triangle].EdgeCA;
                m_Edges[edgeAB].EdgeType = EdgeTypes.Fork;
                m_Edges[edgeBC].EdgeType = EdgeTypes.Fork;
                m_Edges[edgeCA].EdgeType = EdgeTypes.Fork;
                m_Edges[edgeAB].Adjacent = edgeBC;
                m_Edges[edgeBC].Adjacent = edgeCA;
                m_Edges[edgeCA].Adjacent = edgeAB;
            }

            // Triangles are dropped; the forks now carry all junction information.
            m_TrianglesCount = 0;

            for (int edge = 0; edge < m_EdgesCount; edge++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                if (m_Edges[edge].EdgeType == EdgeTypes.Fork)
                {
                    int oppositeEdge = m_Edges[edge].OppositeEdge;
                    // Each strip is checked once, from its lower-index end.
                    if (oppositeEdge < edge) continue;

                    if (m_Edges[oppositeEdge].EdgeType == EdgeTypes.Fork)
                    {
                        // Two forks joined by an empty strip, whose ring is just edgeA and edgeB,
                        // are candidates for merging into one junction.
                        int edgeA = m_Edges[edge].A;
                        int edgeB = m_Edges[oppositeEdge].A;

                        // Найден двойной сегмент
                        if (m_Vertices[edgeA].Next == edgeB && m_Vertices[edgeB].Next == edgeA)
                        {
                            int aNext = m_Edges[edge].Adjacent;
                            int bNext = m_Edges[oppositeEdge].Adjacent;
                            int aPrev = aNext;
                            int bPrev = bNext;
                            // aPrev is the edge before edge in its fork cycle, found by walking
                            // the cycle; bPrev likewise for the other fork.
                            while (m_Edges[aPrev].Adjacent != edge)
                            {
                                if (m_isTimeLimit) ThrowTimeLimitException();

                                aPrev = m_Edges[aPrev].Adjacent;
                            }
                            while (m_Edges[bPrev].Adjacent != oppositeEdge)
                            {
                                if (m_isTimeLimit) ThrowTimeLimitException();

                                bPrev = m_Edges[bPrev].Adjacent;
                            }

                            int aPrevVertex = m_Vertices[m_Edges[bNext].A].Next;
                            int aNextVertex = m_Edges[aPrev].A;
                            int bNextVertex = m_Vertices[m_Edges[aNext].A].Next;
                            int bPrevVertex = m_Edges[bPrev].A;
                            // Merges only when the turn at edgeA and the turn at edgeB, each
                            // measured against the neighbouring fork sides, are not left turns.
                            if (Det(aNextVertex, edgeA, aPrevVertex) <= 0d && Det(bPrevVertex, edgeB, bNextVertex) <= 0d)
                            {
                                // The strip is removed and the two cycles are spliced: aPrev now
                                // leads to bNext and bPrev to aNext, so two three-edge forks
                                // become one four-edge fork.
                                m_Vertices[edgeA].IsRemoved = true;
                                m_Vertices[edgeB].IsRemoved = true;
                                m_Edges[edge].EdgeType = EdgeTypes.Removed;
                                m_Edges[oppositeEdge].EdgeType = EdgeTypes.Removed;
                                m_Edges[aPrev].Adjacent = bNext;
                                m_Edges[bPrev].Adjacent = aNext;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Вычисляет центр разветвления, начинающегося с заданного ребра.
        /// </summary>
        /// <param name="edgeStart">Начальное ребро разветвления.</param>
        /// <returns>Центр разветвления.</returns>
        private static PointF GetForkCenter(int edgeStart)
        {
            // Counts the edges in the fork cycle; each branch contributes one point.
            int count = 0;
            int edge = edgeStart;
            do
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                count++;
                edge = m_Edges[edge].Adjacent;
            } while (edge != edgeStart);

            float[] centersX = new float[count];
            float[] centersY = new float[count];

            edge = edgeStart;
            for (int i = 0; i < count; i++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                float rad;
                int A = m_Edges[edge].A;
                int B = m_Vertices[A].Next;
                // Each branch's point is the median circle centre on the crossing at its mouth.
                MaximizeCircle(A, B, out centersX[i], out centersY[i], out rad);
                edge = m_Edges[edge].Adjacent;
            }

            float centerX = 0f;
            float centerY = 0f;
            for (int i = 0; i < count; i++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                centerX += centersX[i];
                centerY += centersY[i];
            }
            // Starts from the centroid of those points.
            centerX /= count;
            centerY /= count;

            float sumLength = 0f;
            for (int i = 0; i < count; i++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                sumLength += GetLength(centersX[i] - centerX, centersY[i] - centerY);
            }

            // The initial step is the mean distance to the points, and the search stops once the
            // step falls below 0.001 of that mean. Example: three points with total distance 6
            // start at step 2 and stop below 0.002.
            float step = sumLength / count;
            float minStep = FORK_CENTER_EPSILON * sumLength / count;
            while (step > minStep)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // Направление убывания суммы расстояний
                float dirX = 0f;
                float dirY = 0f;
                for (int i = 0; i < count; i++)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    // The sum of unit vectors toward the points is the direction in which the
                    // total distance drops fastest, so the result approaches the point with the
                    // smallest sum of distances.
                    float dx = centersX[i] - centerX;
                    float dy = centersY[i] - centerY;
                    float length = GetLength(dx, dy);
                    dirX += dx / length;
                    dirY += dy / length;
                }

                float dirLength = (float)Math.Sqrt(dirX * dirX + dirY * dirY);
                // A zero direction means the unit vectors cancel and the centre cannot improve.
                if (dirLength == 0f) break;

                dirX /= dirLength;
                dirY /= dirLength;

                // Tries the step along the direction, halving it until the total drops; a
                // successful step size is kept for the next direction rather than reset.
                for (; step > minStep; step *= 0.5f)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    float newX = centerX + dirX * step;
                    float newY = centerY + dirY * step;
                    float newSumLength = 0f;
                    for (int i = 0; i < count; i++)
                    {
                        if (m_isTimeLimit) ThrowTimeLimitException();

                        newSumLength += GetLength(centersX[i] - newX, centersY[i] - newY);
                    }

                    if (newSumLength < sumLength)
                    {
                        sumLength = newSumLength;
                        centerX += dirX * step;
                        centerY += dirY * step;
                        break;
                    }
                }
            }

            return new PointF(centerX, centerY);
        }


        /// <summary>
        /// Выполняет построение полосы срединной линии для заданного ребра.
        /// </summary>
        /// <param name="edgeStart">Начальное ребро сегмента.</param>
        /// <returns>Полоса срединной линии.</returns>
        private static Part BuildSegmentMedian(int edgeStart)
        {
            // Builds one polyline along a strip: a circle centre for each rung from edgeStart to
            // its paired end, with a fork centre added at either end that is a Fork.
            int edgeEnd = m_Edges[edgeStart].OppositeEdge;
            BeginPart();
            if (m_Edges[edgeStart].EdgeType == EdgeTypes.Fork) AddPoint(GetForkCenter(edgeStart));
            int A = m_Edges[edgeStart].A;
            int B = m_Vertices[A].Next;
            float CX, CY, rad;
            MaximizeCircle(A, B, out CX, out CY, out rad);
            AddPoint(CX, CY);
            // A two-vertex strip has a single rung, so only the first centre is emitted.
            if (m_Vertices[B].Next != A)
            {
                while (true)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    // Rung walk: A steps back when B already faces it, otherwise B steps forward;
                    // the walk ends once B's successor is A.
                    if (B == m_Vertices[A].Opposite)
                    {
                        A = m_Vertices[A].Prev;
                    }
                    else
                    {
                        B = m_Vertices[B].Next;
                    }
                    MaximizeCircle(A, B, out CX, out CY, out rad);
                    AddPoint(CX, CY);
                    if (m_Vertices[B].Next == A) break;
                }
            }
            if (m_Edges[edgeEnd].EdgeType == EdgeTypes.Fork) AddPoint(GetForkCenter(edgeEnd));
            return EndPart();
        }


        /// <summary>
        /// Выполняет построение полосы кольцевой срединной линии.
        /// </summary>
        /// <param name="edgeStart">Начальное ребро разрыва.</param>
        /// <returns>Полоса срединной линии.</returns>
        private static Part BuildRingMedian(int edgeStart)
        {
            int edgeEnd = m_Edges[edgeStart].OppositeEdge;
            BeginPart();

            int A = m_Edges[edgeStart].A;
            int B = m_Vertices[A].Next;
            int E = m_Edges[edgeEnd].A;
            int F = m_Vertices[E].Next;
            float AX, AY, EX, EY, DX, DY, rad;
            MaximizeCircle(A, B, out AX, out AY, out rad);
            MaximizeCircle(E, F, out EX, out EY, out rad);
            // Break strips loop back on themselves, so the first and last points are both the
            // midpoint of the two end centres, which closes the polyline.
            AddPoint((AX + EX) * 0.5f, (AY + EY) * 0.5f);

            if (m_Vertices[B].Next != A)
            {
                while (true)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    if (B == m_Vertices[A].Opposite)
                    {
                        A = m_Vertices[A].Prev;
                    }
                    else
                    {
                        B = m_Vertices[B].Next;
                    }

                    // The last rung is not emitted; the closing midpoint takes its place.
                    if (m_Vertices[B].Next == A) break;

                    MaximizeCircle(A, B, out DX, out DY, out rad);
                    AddPoint(DX, DY);
                }
            }
            AddPoint((AX + EX) * 0.5f, (AY + EY) * 0.5f);
            return EndPart();
        }


        /// <summary>
        /// Выполняет построение примитива срединных линий.
        /// </summary>
        /// <returns>Примитив срединных линий.</returns>
        private static Primitive BuildMediansPrimitive()
        {
            Primitive medianLines = new Primitive(GeometryType.Polyline, 0);

            for (int edge = 0; edge < m_EdgesCount; edge++)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                if (m_Edges[edge].EdgeType == EdgeTypes.Removed) continue;
                // Each strip once, from its lower-index end; Break strips become closed rings, all
                // others open polylines with fork ends.
                if (m_Edges[edge].OppositeEdge < edge) continue;
                Part medianLine;

                if (m_Edges[edge].EdgeType == EdgeTypes.Break)
                {
                    medianLine = BuildRingMedian(edge);
                }
                else
                {
                    medianLine = BuildSegmentMedian(edge);
                }
                medianLines.AddPart(medianLine);
            }

            return medianLines;
        }


        /// <summary>
        /// Выполняет построение срединных линий.
        /// </summary>
        /// <param name="medianLines">Примитив срединных линий.</param>
        /// <param name="edgeStart">Ребро, от которого начать обход.</param>
        /// <param name="minLength">Минимальная длина линии срединной линии.</param>
        /// <param name="minWidth">Минимальная ширина срединной линии.</param>
        private static void BuildMedian(Primitive medianLines, int edgeStart, float minLength, float minWidth)
        {
            int A = m_Edges[edgeStart].A;
            int B = m_Vertices[A].Next;
            // A two-vertex strip has no length to follow.
            if (m_Vertices[B].Next == A) return;
            // A rung counts as wide enough when its circle radius is at least half of minWidth.
            float halfMinWidth = minWidth * 0.5f;
            float CX, CY, rad;
            float prev = 0f;
            float length = 0f;
            bool isPartOpen = false;
            // length is the distance travelled along the circle centres from the strip start, and
            // prev records it where the current part began.
            MaximizeCircle(A, B, out CX, out CY, out rad);
            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // Ищем начало достаточно широкой полосы
                do
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    // Searches forward for the first rung whose radius is wide enough; the part
                    // then starts at the previous centre, one step before the threshold is
                    // crossed.
                    float CX2 = CX;
                    float CY2 = CY;
                    if (B == m_Vertices[A].Opposite)
                    {
                        A = m_Vertices[A].Prev;
                    }
                    else
                    {
                        B = m_Vertices[B].Next;
                    }
                    MaximizeCircle(A, B, out CX, out CY, out rad);
                    if (rad >= halfMinWidth)
                    {
                        BeginPart();
                        AddPoint(CX2, CY2);
                        prev = length;
                        AddPoint(CX, CY);
                        length += GetLength(CX - CX2, CY - CY2);
                        isPartOpen = true;
                        break;
                    }
                    length += GetLength(CX - CX2, CY - CY2);
                }
                while (m_Vertices[B].Next != A);

                // No wide rung was left, or the part opened on the very last rung; in the second
                // case that two-point part is dropped.
                if (!isPartOpen || m_Vertices[B].Next == A)
                {
                    isPartOpen = false;
                    break;
                }

                // Продолжаем полосу, пока она достаточно широкая
                do
                {
                    // Extends the part rung by rung; the narrow centre that ends it is added
                    // before the part is closed.
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    float CX1 = CX;
                    float CY1 = CY;
                    if (B == m_Vertices[A].Opposite)
                    {
                        A = m_Vertices[A].Prev;
                    }
                    else
                    {
                        B = m_Vertices[B].Next;
                    }
                    MaximizeCircle(A, B, out CX, out CY, out rad);
                    AddPoint(CX, CY);
                    length += GetLength(CX - CX1, CY - CY1);

                    if (rad < halfMinWidth)
                    {
                        // Parts no longer than minLength are discarded; kept parts store the arc
                        // position of their midpoint, (length + prev) / 2.
                        if (length - prev > minLength)
                        {
                            MedianPartsList.Add(new MedianPart(EndPart(), (length + prev) * 0.5f));
                        }
                        isPartOpen = false;
                        break;
                    }
                }
                while (m_Vertices[B].Next != A);

                // The end of the strip was reached with a part still open.
                if (isPartOpen) break;
            }

            // The open part is kept under the same length rule.
            if (isPartOpen && length - prev > minLength)
            {
                MedianPartsList.Add(new MedianPart(EndPart(), (length + prev) * 0.5f));
            }

            // Positions become distances from the midpoint of the whole path, and parts are
            // emitted nearest-first. Example: path length 100 with parts centred at 20 and 55
            // gives distances 30 and 5, so the part at 55 comes first.
            MedianPartsList.SetCenterPos(length * 0.5f);
            while (!MedianPartsList.IsEmpty)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                medianLines.AddPart(MedianPartsList.Pop());
            }
        }


        /// <summary>
        /// Выполняет построение срединных линий. 
        /// </summary>
        /// <param name="edgesListHead">Голова списка ребер.</param>
        /// <param name="minLength">Минимальная длина линии срединной линии.</param>
        /// <param name="minWidth">Минимальная ширина срединной линии.</param>
        /// <returns>Примитив, содержащий срединные линии.</returns>
        private static Primitive BuildMedianLines(int edgesListHead, float minLength, float minWidth)
        {
            Primitive medianLines = new Primitive(GeometryType.Polyline, 0);

            MedianPartsList.Clear();
            // The median comes from a single path: choose an initial edge, break the group's
            // cycles, find the most valuable pair of ends, join the path between them into one
            // strip and walk it. An empty list yields an empty primitive.
            int edge = FindInitialEdge(edgesListHead);


            // Проверка на NIL
            if (edge == NIL) return medianLines;


            // Collapsing a triangle on every cycle leaves a tree of strips, so each pair of ends
            // is joined by one path for the searches below.
            BreakCycles(edge);


            int leftBorder = UNDEFINED;
            int topBorder = UNDEFINED;
            int rightBorder = UNDEFINED;
            int bottomBorder = UNDEFINED;
            int deadlock = UNDEFINED;
            int separator = UNDEFINED;

            float leftBorderArea = 0f;
            float topBorderArea = 0f;
            float rightBorderArea = 0f;
            float bottomBorderArea = 0f;
            float deadlockArea = 0f;
            float separatorArea = 0f;

            // The first search gives, for each kind of end, the end with the most area on its path
            // from the initial edge; those ends are the candidate starts.
            FindBestEndEdge(edge, out leftBorder, out leftBorderArea, out topBorder, out topBorderArea, out rightBorder, out rightBorderArea, out bottomBorder, out bottomBorderArea, out deadlock, out deadlockArea, out separator, out separatorArea);


            int start = UNDEFINED;
            int end = UNDEFINED;
            float startArea = 0f;

            int endLeft, endTop, endRight, endBottom, endBorder, endDeadlock, endSeparator, ignoredEdge;
            float endLeftArea, endTopArea, endRightArea, endBottomArea, endBorderArea, endDeadlockArea, endSeparatorArea, ignoredArea;

            if (leftBorder != UNDEFINED)
            {
                // From a left-border start, end areas are weighted by how the sides relate: same
                // side 1.5, adjacent 2.0, opposite 2.5. Example: a right end at area 10 scores 25
                // and beats a top end at area 12 scoring 24.
                FindBestEndEdge(leftBorder, out endLeft, out endLeftArea, out endTop, out endTopArea, out endRight, out endRightArea, out endBottom, out endBottomArea, out ignoredEdge, out ignoredArea, out ignoredEdge, out ignoredArea);
                endLeftArea *= SAME_BORDER_WEIGHT;
                endTopArea *= ADJACENT_BORDERS_WEIGHT;
                endRightArea *= OPPOSITE_BORDERS_WEIGHT;
                endBottomArea *= ADJACENT_BORDERS_WEIGHT;
                // Strict comparisons keep the first best among equal scores, and a score must
                // exceed 0 to be chosen.
                if (endLeftArea > startArea)
                {
                    startArea = endLeftArea;
                    start = leftBorder;
                    end = endLeft;
                }
                if (endTopArea > startArea)
                {
                    startArea = endTopArea;
                    start = leftBorder;
                    end = endTop;
                }
                if (endRightArea > startArea)
                {
                    startArea = endRightArea;
                    start = leftBorder;
                    end = endRight;
                }
                if (endBottomArea > startArea)
                {
                    startArea = endBottomArea;
                    start = leftBorder;
                    end = endBottom;
                }
            }

            if (topBorder != UNDEFINED)
            {
                // Top-border start: bottom is the opposite side, left and right are adjacent.
                FindBestEndEdge(topBorder, out endLeft, out endLeftArea, out endTop, out endTopArea, out endRight, out endRightArea, out endBottom, out endBottomArea, out ignoredEdge, out ignoredArea, out ignoredEdge, out ignoredArea);
                endLeftArea *= ADJACENT_BORDERS_WEIGHT;
                endTopArea *= SAME_BORDER_WEIGHT;
                endRightArea *= ADJACENT_BORDERS_WEIGHT;
                endBottomArea *= OPPOSITE_BORDERS_WEIGHT;
                if (endLeftArea > startArea)
                {
                    startArea = endLeftArea;
                    start = topBorder;
                    end = endLeft;
                }
                if (endTopArea > startArea)
                {
                    startArea = endTopArea;
                    start = topBorder;
                    end = endTop;
                }
                if (endRightArea > startArea)
                {
                    startArea = endRightArea;
                    start = topBorder;
                    end = endRight;
                }
                if (endBottomArea > startArea)
                {
                    startArea = endBottomArea;
                    start = topBorder;
                    end = endBottom;
                }
            }

            if (rightBorder != UNDEFINED)
            {
                // Right-border start: left is the opposite side.
                FindBestEndEdge(rightBorder, out endLeft, out endLeftArea, out endTop, out endTopArea, out endRight, out endRightArea, out endBottom, out endBottomArea, out ignoredEdge, out ignoredArea, out ignoredEdge, out ignoredArea);
                endLeftArea *= OPPOSITE_BORDERS_WEIGHT;
                endTopArea *= ADJACENT_BORDERS_WEIGHT;
                endRightArea *= SAME_BORDER_WEIGHT;
                endBottomArea *= ADJACENT_BORDERS_WEIGHT;
                if (endLeftArea > startArea)
                {
                    startArea = endLeftArea;
                    start = rightBorder;
                    end = endLeft;
                }
                if (endTopArea > startArea)
                {
                    startArea = endTopArea;
                    start = rightBorder;
                    end = endTop;
                }
                if (endRightArea > startArea)
                {
                    startArea = endRightArea;
                    start = rightBorder;
                    end = endRight;
                }
                if (endBottomArea > startArea)
                {
                    startArea = endBottomArea;
                    start = rightBorder;
                    end = endBottom;
                }
            }

            if (bottomBorder != UNDEFINED)
            {
                // Bottom-border start: top is the opposite side.
                FindBestEndEdge(bottomBorder, out endLeft, out endLeftArea, out endTop, out endTopArea, out endRight, out endRightArea, out endBottom, out endBottomArea, out ignoredEdge, out ignoredArea, out ignoredEdge, out ignoredArea);
                endLeftArea *= ADJACENT_BORDERS_WEIGHT;
                endTopArea *= OPPOSITE_BORDERS_WEIGHT;
                endRightArea *= ADJACENT_BORDERS_WEIGHT;
                endBottomArea *= SAME_BORDER_WEIGHT;
                if (endLeftArea > startArea)
                {
                    startArea = endLeftArea;
                    start = bottomBorder;
                    end = endLeft;
                }
                if (endTopArea > startArea)
                {
                    startArea = endTopArea;
                    start = bottomBorder;
                    end = endTop;
                }
                if (endRightArea > startArea)
                {
                    startArea = endRightArea;
                    start = bottomBorder;
                    end = endRight;
                }
                if (endBottomArea > startArea)
                {
                    startArea = endBottomArea;
                    start = bottomBorder;
                    end = endBottom;
                }
            }

            if (deadlock != UNDEFINED)
            {
                // Passing one variable for all four border outputs makes them aliases, so inside
                // FindBestEndEdge every border comparison reads and writes the same value; it ends
                // up holding the border end with the largest area whatever its side.
                FindBestEndEdge(deadlock, out endBorder, out endBorderArea, out endBorder, out endBorderArea, out endBorder, out endBorderArea, out endBorder, out endBorderArea, out endDeadlock, out endDeadlockArea, out endSeparator, out endSeparatorArea);
                // Dead-end start: border ends weighted 1.25, dead ends 1.0, separators by
                // BORDER_WEIGHT, 0.75.
                endBorderArea *= 1.25f;
                endDeadlockArea *= 1.0f;
                endSeparatorArea *= BORDER_WEIGHT;
                if (endBorderArea > startArea)
                {
                    startArea = endBorderArea;
                    start = deadlock;
                    end = endBorder;
                }
                if (endDeadlockArea > startArea)
                {
                    startArea = endDeadlockArea;
                    start = deadlock;
                    end = endDeadlock;
                }
                if (endSeparatorArea > startArea)
                {
                    startArea = endSeparatorArea;
                    start = deadlock;
                    end = endSeparator;
                }
            }

            if (separator != UNDEFINED)
            {
                FindBestEndEdge(separator, out endBorder, out endBorderArea, out endBorder, out endBorderArea, out endBorder, out endBorderArea, out endBorder, out endBorderArea, out endDeadlock, out endDeadlockArea, out endSeparator, out endSeparatorArea);
                // Separator start: border ends 1.0, dead ends 0.75, separators 0.5.
                endBorderArea *= 1.0f;
                endDeadlockArea *= BORDER_WEIGHT;
                endSeparatorArea *= 0.5f;
                if (endBorderArea > startArea)
                {
                    startArea = endBorderArea;
                    start = separator;
                    end = endBorder;
                }
                if (endDeadlockArea > startArea)
                {
                    startArea = endDeadlockArea;
                    start = separator;
                    end = endDeadlock;
                }
                if (endSeparatorArea > startArea)
                {
                    startArea = endSeparatorArea;
                    start = separator;
                    end = endSeparator;
                }
            }

            // No candidate scored above zero.
            if (start == UNDEFINED) return medianLines;

            // Collapses the triangles on the chosen path, then walks the resulting single strip
            // from start.
            JoinPathSegments(start, end);
            BuildMedian(medianLines, start, minLength, minWidth);

            return medianLines;
        }


        /// <summary>
        /// Выполняет обход и сканирование заданной границной линии.
        /// </summary>
        /// <param name="startEdge">Ребро, от которого начать обход.</param>
        /// <returns>Длина заданной границной линии.</returns>
        private static float ScanBorder(int startEdge)
        {
            double borderLineLength = 0d;
            int edge = startEdge;
            do
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // Follows the contour from the end of the current edge, summing the lengths of
                // sides whose start carries no edge, until it reaches a vertex that starts an
                // edge.
                int vertexNext = m_Vertices[m_Edges[edge].A].Next;
                float nextVertexX = m_Vertices[vertexNext].X;
                float nextVertexY = m_Vertices[vertexNext].Y;
                while (m_Vertices[vertexNext].Edge == NIL)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    float vertexX = nextVertexX;
                    float vertexY = nextVertexY;
                    vertexNext = m_Vertices[vertexNext].Next;
                    nextVertexX = m_Vertices[vertexNext].X;
                    nextVertexY = m_Vertices[vertexNext].Y;
                    borderLineLength += Math.Sqrt((nextVertexX - vertexX) * (nextVertexX - vertexX) + (nextVertexY - vertexY) * (nextVertexY - vertexY));
                }
                edge = m_Vertices[vertexNext].Edge;

                // A triangle side: the boundary turns to the side before it in the triangle
                // (AB→CA, BC→AB, CA→BC).
                if (m_Edges[edge].EdgeType == EdgeTypes.Triangle) // Проверка на ребро, лежащее на не границной линии
                {
                    int triangle = m_Edges[edge].Adjacent;
                    if (edge == m_Triangles[triangle].EdgeAB)
                    {
                        edge = m_Triangles[triangle].EdgeCA;
                    }
                    else if (edge == m_Triangles[triangle].EdgeBC)
                    {
                        edge = m_Triangles[triangle].EdgeAB;
                    }
                    else
                    {
                        edge = m_Triangles[triangle].EdgeBC;
                    }
                }
                else if (m_Edges[edge].EdgeType == EdgeTypes.Separator || m_Edges[edge].EdgeType == EdgeTypes.Corc) // Проверка на полигон и кольца
                {
                    // Separator and Corc edges are cross-linked through Adjacent, so the scan
                    // jumps across a collapsed junction.
                    edge = m_Edges[edge].Adjacent;
                }
                else
                {
                    // Any other edge type is an open end and stops the scan.
                    break;
                }
                // Edges passed are marked scanned with 0, so BuildBorderLines starts no second
                // scan from them; reaching startEdge again ends a closed loop.
                m_Edges[edge].BorderLineLength = 0f;
            } while (edge != startEdge);

            return (float)borderLineLength;
        }


        /// <summary>
        /// Построение границы.
        /// </summary>
        /// <param name="startEdge">Ребро, от которого начать обход.</param>
        private static void BuildBorder(int startEdge)
        {
            // Emits, as points, the same path that ScanBorder measured, starting at the end vertex
            // of startEdge and stopping at an open end or back at startEdge.
            BeginPart();
            int edge = startEdge;
            int vertex = m_Vertices[m_Edges[edge].A].Next;
            AddPoint(m_Vertices[vertex].X, m_Vertices[vertex].Y);
            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                while (m_Vertices[vertex].Edge == NIL)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    vertex = m_Vertices[vertex].Next;
                    AddPoint(m_Vertices[vertex].X, m_Vertices[vertex].Y);
                }
                edge = m_Vertices[vertex].Edge;

                if (m_Edges[edge].EdgeType == EdgeTypes.Triangle) // Проверка на ребро, лежащее на не границной линии
                {
                    int triangle = m_Edges[edge].Adjacent;
                    if (edge == m_Triangles[triangle].EdgeAB)
                    {
                        edge = m_Triangles[triangle].EdgeCA;
                    }
                    else if (edge == m_Triangles[triangle].EdgeBC)
                    {
                        edge = m_Triangles[triangle].EdgeAB;
                    }
                    else
                    {
                        edge = m_Triangles[triangle].EdgeBC;
                    }
                }
                else if (m_Edges[edge].EdgeType == EdgeTypes.Separator || m_Edges[edge].EdgeType == EdgeTypes.Corc) // Проверка на полигон и кольца
                {
                    edge = m_Edges[edge].Adjacent;
                }
                else
                {
                    break;
                }
                if (edge == startEdge) break;

                vertex = m_Vertices[m_Edges[edge].A].Next;
            }
        }


        /// <summary>
        /// Создание границ.
        /// </summary>
        /// <param name="edgesListHead">Голова списка ребер.</param>
        /// <param name="minLength">Минимальная длина линии границы.</param>
        /// <returns>Примитив, содержащий границы.</returns>
        private static Primitive BuildBorderLines(int edgesListHead, float minLength)
        {
            Primitive borderLines = new Primitive(GeometryType.Polyline, 0);

            int edge = edgesListHead;

            // Бесконечная длина сегмента
            while (edge != NIL)
            {
                // Each Separator gets a companion Corc edge starting at the vertex
                // CollapseTriangle stored in its Adjacent. The two are cross-linked through
                // Adjacent, and the new edge is inserted right after the list head so the loops
                // below reach it.
                if (m_isTimeLimit) ThrowTimeLimitException();

                if (m_Edges[edge].EdgeType == EdgeTypes.Separator)
                {
                    int vertex = m_Edges[edge].Adjacent;
                    int newEdge = AddEdge(vertex, m_Vertices[vertex].Next, edge, EdgeTypes.Corc);
                    m_Edges[edge].Adjacent = newEdge;
                    m_Edges[newEdge].BorderLineLength = float.PositiveInfinity;
                    m_Edges[newEdge].Next = m_Edges[edgesListHead].Next;
                    m_Edges[edgesListHead].Next = newEdge;
                }

                // Infinity marks an edge as not yet scanned.
                m_Edges[edge].BorderLineLength = float.PositiveInfinity;
                edge = m_Edges[edge].Next;
            }

            edge = edgesListHead;
            while (edge != NIL)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // Open boundaries are scanned first, from their Border or Deadlock end, so each is
                // measured from one end.
                if (m_Edges[edge].EdgeType == EdgeTypes.Border || m_Edges[edge].EdgeType == EdgeTypes.Deadlock)
                {
                    if (float.IsPositiveInfinity(m_Edges[edge].BorderLineLength))
                    {
                        float borderLineLength = ScanBorder(edge);
                        // A length at or below minLength is not stored; the start edge then keeps
                        // 0 if the scan looped back to it, or infinity otherwise, and either value
                        // keeps it from being picked below.
                        if (borderLineLength > minLength) m_Edges[edge].BorderLineLength = borderLineLength;
                    }
                }
                edge = m_Edges[edge].Next;
            }

            edge = edgesListHead;
            while (edge != NIL)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                // Boundaries still unscanned are reached only through interior edge types; they
                // are closed loops and are scanned from any of their edges.
                if (m_Edges[edge].EdgeType == EdgeTypes.Break || m_Edges[edge].EdgeType == EdgeTypes.Triangle || m_Edges[edge].EdgeType == EdgeTypes.Separator || m_Edges[edge].EdgeType == EdgeTypes.Corc)
                {
                    if (float.IsPositiveInfinity(m_Edges[edge].BorderLineLength))
                    {
                        float borderLineLength = ScanBorder(edge);
                        if (borderLineLength > minLength) m_Edges[edge].BorderLineLength = borderLineLength;
                    }
                }
                edge = m_Edges[edge].Next;
            }

            // Repeatedly emits the longest measured boundary and zeroes it, so parts come out in
            // descending order of length.
            while (true)
            {
                if (m_isTimeLimit) ThrowTimeLimitException();

                float maximo = 0f;
                int maximal = NIL;
                edge = edgesListHead;

                while (edge != NIL)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    float segmentLength = m_Edges[edge].BorderLineLength;
                    if (segmentLength != float.PositiveInfinity && segmentLength > maximo)
                    {
                        maximal = edge;
                        maximo = segmentLength;
                    }
                    edge = m_Edges[edge].Next;
                }
                if (maximal == NIL) break;

                BuildBorder(maximal);
                m_Edges[maximal].BorderLineLength = 0f;
                Part border = EndPart();
                borderLines.AddPart(border);
            }

            return borderLines;
        }


        /// <summary>
        /// Подготавливает к начал добавления новой полосы.
        /// </summary>
        private static void BeginPart()
        {
            // The point buffer is shared; only the count is reset.
            m_PointsCount = 0;
        }


        /// <summary>
        /// Завершает определение новой полосы и возвращает ее.
        /// </summary>
        /// <returns>Новая полоса.</returns>
        private static Part EndPart()
        {
            // Copies exactly the points added since BeginPart into a new array, so the shared
            // buffer can be reused for the next part.
            PointF[] points = new PointF[m_PointsCount];
            Array.Copy(m_Points, points, m_PointsCount);
            return new Part(points);
        }


        /// <summary>
        /// Добавляет заданную точку в текущую полосу.
        /// </summary>
        /// <param name="x">X-координата добавляемой точки.</param>
        /// <param name="y">Y-координата добавляемой точки.</param>
        public static void AddPoint(float x, float y)
        {
            // Doubles the buffer when full; one doubling always suffices for one point.
            if (m_PointsCount + 1 > m_Points.Length)
            {
                PointF[] oldPoints = m_Points;
                m_Points = new PointF[m_Points.Length * 2];
                Array.Copy(oldPoints, m_Points, m_PointsCount);
            }

            m_Points[m_PointsCount++] = new PointF(x, y);
        }


        /// <summary>
        /// Добавляет заданную точку в текущую полосу.
        /// </summary>
        /// <param name="point">Добавляемая точка.</param>
        public static void AddPoint(PointF point)
        {
            if (m_PointsCount + 1 > m_Points.Length)
            {
                PointF[] oldPoints = m_Points;
                m_Points = new PointF[m_Points.Length * 2];
                Array.Copy(oldPoints, m_Points, m_PointsCount);
            }

            m_Points[m_PointsCount++] = point;
        }


        /// <summary>
        /// Запускает таймер.
        /// </summary>
        private static void BeginTimer()
        {
            // A one-shot System.Threading.Timer calls SetTimeLimitFlag once after m_TimeLimit
            // milliseconds, 3000 here, on a thread-pool thread; a limit of zero or less starts no
            // timer.
            if (m_TimeLimit > 0) m_Timer = new Timer(SetTimeLimitFlag, null, m_TimeLimit, Timeout.Infinite);
            // Clears the flag left set by an earlier run that timed out.
            m_isTimeLimit = false;
        }


        /// <summary>
        /// Завершает таймер.
        /// </summary>
        private static void EndTimer()
        {
            if (m_Timer != null)
            {
                // Disposing stops the timer from firing later; m_Timer is cleared for the next
                // run.
                m_Timer.Dispose();
                m_Timer = null;
            }
        }


        /// <summary>
        /// Устанавливает флаг превышения лимита времени.
        /// </summary>
        /// <param name="p">Параметры.</param>
        private static void SetTimeLimitFlag(object p)
        {
            // Only sets the flag; the worker sees it at its next check and throws.
            m_isTimeLimit = true;
        }


        /// <summary>
        /// Выполняет прерывание операции и возбуждает метод исключения.
        /// </summary>
        private static void ThrowTimeLimitException()
        {
            // A plain Exception that unwinds through the entry point's finally block, which
            // releases the mutex; partial results are discarded.
            throw new Exception("Превышен лимит времени");
        }


        /// <summary>
        /// Представляет вершину.
        /// </summary>
        private struct Vertex
        {
            /// <summary>
            /// Координата X.
            /// </summary>
            public float X;

            /// <summary>
            /// Координата Y.
            /// </summary>
            public float Y;

            /// <summary>
            /// Следующая вершина.
            /// </summary>
            public int Next;

            /// <summary>
            /// Предыдущая вершина.
            /// </summary>
            public int Prev;

            /// <summary>
            /// Ребро, выходящее из вершины.
            /// </summary>
            public int Edge;

            /// <summary>
            /// Противоположная вершина.
            /// </summary>
            public int Opposite;

            /// <summary>
            /// Признак активности вершины.
            /// </summary>
            public bool IsActive;

            /// <summary>
            /// Поле, указывающее на то, что вершина удалена.
            /// </summary>
            public bool IsRemoved;

            /// <summary>
            /// Следующая вершина при разделении пространства.
            /// </summary>
            public int IndexNext;

            /// <summary>
            /// Инициализирует новый экземпляр структуры :class_name:`Triangulator.Vertex` c заданными настройками.
            /// </summary>
            /// <param name="x">X-Координата вершины.</param>
            /// <param name="y">Y-Координата вершины.</param>
            /// <param name="next">Следующая вершина.</param>
            /// <param name="prev">Предыдущая вершина.</param>
            /// <param name="edge">Ребро, выходящее из вершины.</param>
            /// <param name="opposite">Противоположная вершина.</param>
            /// <param name="isActive">Признак активности вершины.</param>
            public Vertex(float x, float y, int next, int prev, int edge, int opposite, bool isActive)
            {
                X = x;
                Y = y;
                Next = next;
                Prev = prev;
                Edge = edge;
                Opposite = opposite;
                IsActive = isActive;
                // IsRemoved starts false and IndexNext NIL until BuildDivisionsTree threads the
                // vertex into its list.
                IsRemoved = false;
                IndexNext = NIL;
            }
        }


        /// <summary>
        /// Представляет ребро.
        /// </summary>
        private struct Edge
        {
            /// <summary>
            /// Представляет вершину-начало ребра.
            /// </summary>
            public int A;

            /// <summary>
            /// Представляет смежный треугольник для ребра.
            /// </summary>
            public int Adjacent;

            /// <summary>
            /// Противоположный сегмент.
            /// </summary>
            public int OppositeEdge;

            /// <summary>
            /// Ширина сегмента.
            /// </summary>
            public float SegmentWidth;

            /// <summary>
            /// Площадь сегмента.
            /// </summary>
            public float SegmentArea;

            /// <summary>
            /// Длина границной линии.
            /// </summary>
            public float BorderLineLength;

            /// <summary>
            /// Тип ребра.
            /// </summary>
            public EdgeTypes EdgeType;

            /// <summary>
            /// Следующее ребро.
            /// </summary>
            public int Next;

            /// <summary>
            /// Выполняет инициализацию ребра заданными параметрами.
            /// </summary>
            /// <param name="A">Вершина-начало ребра.</param>
            /// <param name="adjacent">Смежный треугольник для ребра.</param>
            /// <param name="edgeType">Тип ребра.</param>
            public void Init(int A, int adjacent, EdgeTypes edgeType)
            {
                this.A = A;
                Adjacent = adjacent;
                // OppositeEdge NIL means the edge is not yet paired into a strip.
                OppositeEdge = NIL;
                SegmentWidth = 0f;
                SegmentArea = 0f;
                EdgeType = edgeType;
            }
        }


        /// <summary>
        /// Представляет узел дерева разделения пространства.
        /// </summary>
        private struct Division
        {
            /// <summary>
            /// Флаги.
            /// </summary>
            public DivisionFlags Flags;

            /// <summary>
            /// X-Координата.
            /// </summary>
            public float X;

            /// <summary>
            /// Y-Координата.
            /// </summary>
            public float Y;

            /// <summary>
            /// Левый верхний угол.
            /// </summary>
            public int TopLeft;

            /// <summary>
            /// Правый верхний угол.
            /// </summary>
            public int TopRight;

            /// <summary>
            /// Левый нижний угол.
            /// </summary>
            public int BottomLeft;

            /// <summary>
            /// Правый нижний угол.
            /// </summary>
            public int BottomRight;

        
            /// <summary>
            /// Инициализирует новый экземпляр структуры :class_name:`Triangulator.Division` c заданной точкой разделения.
            /// </summary>
            /// <param name="x">X-Координата точки разделения.</param>
            /// <param name="y">Y-Координата точки разделения.</param>
            public Division(float x, float y)
            {
                // No flags means all four children are read as vertex-list heads, and NIL means an
                // empty quadrant.
                Flags = (DivisionFlags)0;
                X = x;
                Y = y;
                TopLeft = NIL;
                TopRight = NIL;
                BottomLeft = NIL;
                BottomRight = NIL;
            }
        }


        /// <summary>
        /// Представляет полосу срединных линий.
        /// </summary>
        private struct MedianPart
        {
            /// <summary>
            /// Представляет полосу срединной линии.
            /// </summary>
            public Part Part;
            
            /// <summary>
            /// Представляет положение полосы срединной линии.
            /// </summary>
            public float Pos;
            
            
            /// <summary>
            /// Инициализирует новый экземпляр структуры :class_name:`Triangulator.MedianPart` c заданными настройками.
            /// </summary>
            /// <param name="part">Полоса срединной линии.</param>
            /// <param name="pos">Положение полосы.</param>
            public MedianPart(Part part, float pos)
            {
                Part = part;
                Pos = pos;
            }
        }


        /// <summary>
        /// Представляет стек.
        /// </summary>
        private class Stack
        {
            /// <summary>
            /// Представляет данные, содержащиеся в стеке.
            /// </summary>
            private static int[] m_Data;

            /// <summary>
            /// Представляет вершину стека.
            /// </summary>
            private static int m_Top;


            /// <summary>
            /// Инициализирует одни экземпляры при загрузки класса.
            /// </summary>
            static Stack()
            {
                // One shared stack of edge indices for Triangulate, BreakCycles, JoinPathSegments
                // and FindBestEndEdge; each clears it before use, and under the mutex they run one
                // after another.
                m_Data = new int[INITIAL_STACK_SIZE];
                m_Top = 0;
            }


            /// <summary>
            /// Инициализирует новый экземпляр класса :class_name:`Triangulator.Stack` c заданными настройками.
            /// </summary>
            private Stack()
            {
            }


            /// <summary>
            /// Очищает стек.
            /// </summary>
            public static void Clear()
            {
                m_Top = 0;
            }


            /// <summary>
            /// Добавляет заданное значение в стек.
            /// </summary>
            /// <param name="val">Добавляемое значение.</param>
            public static void Push(int val)
            {
                // Doubles until there is room; one doubling is enough, and the loop also polls the
                // timeout.
                while (m_Top >= m_Data.Length)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    int[] oldData = m_Data;
                    m_Data = new int[m_Data.Length * 2];
                    Array.Copy(oldData, m_Data, m_Top);
                }

                m_Data[m_Top++] = val;
            }


            /// <summary>
            /// Выбирает значение из вершины стека.
            /// </summary>
            /// <returns>Выбранное значение.</returns>
            public static int Pop()
            {
                // No emptiness check; callers test IsEmpty first or know the stack holds an
                // element.
                return m_Data[--m_Top];
            }


            /// <summary>
            /// Выбирает значение из вершины стека, не удаляя его.
            /// </summary>
            /// <returns>Выбранное значение.</returns>
            public static int Peek()
            {
                // Reads the top without removing it; the path searches use this to look at the
                // current path end.
                return m_Data[m_Top - 1];
            }


            /// <summary>
            /// Очищает память, занимаемую стеком.
            /// </summary>
            public static void Flush()
            {
                // Shrinks back only if the stack has grown.
                if (m_Data.Length != INITIAL_STACK_SIZE) m_Data = new int[INITIAL_STACK_SIZE];
            }
            

            /// <summary>
            /// Возвращает значение, указывающее, является ли стек пустым.
            /// </summary>
            public static bool IsEmpty
            {
                get { return m_Top == 0; }
            }
        }


        /// <summary>
        /// Представляет стек разделений.
        /// </summary>
        private class DivisionStack
        {
            /// <summary>
            /// Представляет данные, содержащиеся в стеке.
            /// </summary>
            private static int[] m_Data;

            /// <summary>
            /// Представляет вершину стека.
            /// </summary>
            private static int m_Top;


            /// <summary>
            /// Статистический конструктор, инициализирующий свойства класса.
            /// </summary>
            static DivisionStack()
            {
                m_Data = new int[INITIAL_STACK_SIZE];
                m_Top = 0;
            }


            /// <summary>
            /// Инициализирует новый экземпляр класса :class_name:`Triangulator.DivisionStack` c заданными настройками.
            /// </summary>
            private DivisionStack()
            {
            }


            /// <summary>
            /// Очищает стек.
            /// </summary>
            public static void Clear()
            {
                m_Top = 0;
            }


            /// <summary>
            /// Добавляет заданное значение в стек.
            /// </summary>
            /// <param name="index">Значение, отличное от отрицательного.</param>
            /// <param name="isDivision">Значение, указывающее на то, является ли добавляемый элемент разделением.</param>
            public static void Push(int index, bool isDivision)
            {
                while (m_Top >= m_Data.Length)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    int[] oldData = m_Data;
                    m_Data = new int[m_Data.Length * 2];
                    Array.Copy(oldData, m_Data, m_Top);
                }
                if (isDivision)
                {
                    m_Data[m_Top++] = index;
                }
                else
                {
                    // Vertex-list heads are stored as −2 − index, so they are negative and
                    // distinct from division indices (0 or more); NIL (−1) maps to −1 and decodes
                    // back to NIL, so an empty list survives the round trip. Example: head 5 is
                    // stored as −7.
                    m_Data[m_Top++] = -2 - index;
                }
            }


            /// <summary>
            /// Выбирает значение из вершины стека.
            /// </summary>
            /// <param name="index">Выбранное значение.</param>
            /// <returns>Значение, указывающее на то, является ли выбранный элемент разделением.</returns>
            public static bool Pop(out int index)
            {
                // Decodes: non-negative values are divisions, and a negative value returns −val −
                // 2; for example −7 gives 5.
                int val = m_Data[--m_Top];
                if (val >= 0)
                {
                    index = val;
                    return true;
                }
                else
                {
                    index = -val - 2;
                    return false;
                }
            }


            /// <summary>
            /// Очищает память, занимаемую стеком.
            /// </summary>
            public static void Flush()
            {
                if (m_Data.Length != INITIAL_STACK_SIZE) m_Data = new int[INITIAL_STACK_SIZE];
            }


            /// <summary>
            /// Возвращает значение, указывающее, является ли стек пустым.
            /// </summary>
            public static bool IsEmpty
            {
                get { return m_Top <= 0; }
            }
        }


        /// <summary>
        /// Представляет список полос срединных линий.
        /// </summary>
        private class MedianPartsList
        {
            /// <summary>
            /// Представляет элементы, содержащиеся в списке.
            /// </summary>
            private static MedianPart[] m_Data;

            /// <summary>
            /// Представляет количество элементов в списке.
            /// </summary>
            private static int m_Count;

            /// <summary>
            /// Инициализирует одни экземпляры при загрузки класса.
            /// </summary>
            static MedianPartsList()
            {
                m_Data = new MedianPart[MEDIAN_PARTS_LIST_INITIAL_CAPACITY];
                m_Count = 0;
            }


            /// <summary>
            /// Инициализирует новый экземпляр класса :class_name:`Triangulator.MedianPartsList` c заданными настройками.
            /// </summary>
            private MedianPartsList()
            {
            }


            /// <summary>
            /// Очищает список.
            /// </summary>
            public static void Clear()
            {
                m_Count = 0;
            }


            /// <summary>
            /// Выполняет добавление элемента в список.
            /// </summary>
            /// <param name="medianPart">Добавляемый элемент.</param>
            public static void Add(MedianPart medianPart)
            {
                if (m_Count >= m_Data.Length)
                {
                    MedianPart[] oldLength = m_Data;
                    m_Data = new MedianPart[m_Data.Length * 2];
                    Array.Copy(oldLength, m_Data, m_Count);
                }
                // Doubles the array when full before appending.
                m_Data[m_Count++] = medianPart;
            }


            /// <summary>
            /// Выполняет центральный сдвиг позиций полос срединных линий.
            /// </summary>
            /// <param name="centerPos">Позиция центра.</param>
            public static void SetCenterPos(float centerPos)
            {
                for (int i = 0; i < m_Count; i++)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    // Pos becomes its distance from the centre position.
                    m_Data[i].Pos = Math.Abs(m_Data[i].Pos - centerPos);
                }
            }


            /// <summary>
            /// Выбирает из списка элемент, ближайший к центру.
            /// </summary>
            /// <returns>Выбранный элемент.</returns>
            public static Part Pop()
            {
                // Linear scan for the smallest distance; on ties slot 0 wins, otherwise the
                // highest index among equals.
                int pos = 0;
                float minPos = m_Data[pos].Pos;
                for (int i = m_Count - 1; i > 0; i--)
                {
                    if (m_isTimeLimit) ThrowTimeLimitException();

                    if (m_Data[i].Pos < minPos)
                    {
                        pos = i;
                        minPos = m_Data[pos].Pos;
                    }
                }
                Part minPart = m_Data[pos].Part;
                // The chosen element is removed by moving the last element into its slot, so order
                // is not kept; callers check IsEmpty before each call.
                m_Data[pos] = m_Data[--m_Count];
                return minPart;
            }


            /// <summary>
            /// Очищает память, занимаемую списком.
            /// </summary>
            public static void Flush()
            {
                if (m_Data.Length != MEDIAN_PARTS_LIST_INITIAL_CAPACITY) m_Data = new MedianPart[MEDIAN_PARTS_LIST_INITIAL_CAPACITY];
            }


            /// <summary>
            /// Возвращает значение, указывающее, является ли список пустым.
            /// </summary>
            public static bool IsEmpty
            {
                get { return m_Count == 0; }
            }
        }


        /// <summary>
        /// Представляет состояние разделения для дерева разделения пространства.
        /// </summary>
        private enum DivisionFlags
        {
            /// <summary>
            /// Представляет разделение из верхнего левого угла.
            /// </summary>
            TopLeftIsDivision = 0x1,

            /// <summary>
            /// Представляет разделение из верхнего правого угла.
            /// </summary>
            TopRightIsDivision = 0x2,

            /// <summary>
            /// Представляет разделение из нижнего левого угла.
            /// </summary>
            BottomLeftIsDivision = 0x4,

            /// <summary>
            /// Представляет разделение из нижнего правого угла.
            /// </summary>
            BottomRightIsDivision = 0x8
        }


        /// <summary>
        /// Представляет типы ребер.
        /// </summary>
        private enum EdgeTypes
        {
            /// <summary>
            /// Ребро удалено.
            /// </summary>
            Removed,

            /// <summary>
            /// Ребро является тупиком.
            /// </summary>
            Deadlock,

            /// <summary>
            /// Ребро лежит на границной линии.
            /// </summary>
            Border,

            /// <summary>
            /// Ребро лежит на одном из треугольников.
            /// </summary>
            Triangle,

            /// <summary>
            /// Ребро является разомкнутым.
            /// </summary>
            Unclosed,

            /// <summary>
            /// Ребро является разрывом.
            /// </summary>
            Break,

            /// <summary>
            /// Ребро разделяет полигоны или пересекает срединную линию.
            /// </summary>
            Separator,

            /// <summary>
            /// Ребро является границной линией полигонов или колец.
            /// </summary>
            Corc,

            /// <summary>
            /// Ребро является разветвлением.
            /// </summary>
            Fork
        }


        /// <summary>
        /// Представляет треугольник.
        /// </summary>
        private struct Triangle
        {
            /// <summary>
            /// Ребро, идущее из точки A в точку B.
            /// </summary>
            public int EdgeAB;

            /// <summary>
            /// Ребро, идущее из точки B в точку C.
            /// </summary>
            public int EdgeBC;

            /// <summary>
            /// Ребро, идущее из точки C в точку A.
            /// </summary>
            public int EdgeCA;

            /// <summary>
            /// Площадь треугольника.
            /// </summary>
            public float Area;

            /// <summary>
            /// Флаг, указывающий на то, что треугольник должен быть оптимизирован.
            /// </summary>
            public bool MustOptimize;

            /// <summary>
            /// Состояние треугольника.
            /// </summary>
            public TriangleStates State;
        }


        /// <summary>
        /// Представляет состояние треугольников.
        /// </summary>
        private enum TriangleStates
        {
            /// <summary>
            /// Треугольник не посещен.
            /// </summary>
            None = 0,

            /// <summary>
            /// Бинарная маска, используемая c вершиной AB.
            /// </summary>
            FromAB = 0x1,

            /// <summary>
            /// Бинарная маска, используемая c вершиной BC.
            /// </summary>
            FromBC = 0x2,

            /// <summary>
            /// Бинарная маска, используемая c вершиной CA.
            /// </summary>
            FromCA = 0x3,

            /// <summary>
            /// Бинарная маска, используемая c вершиной.
            /// </summary>
            From = 0x3,

            /// <summary>
            /// Бинарная маска, используемая для перехода в вершину AB.
            /// </summary>
            ToAB = 0x4,

            /// <summary>
            /// Бинарная маска, используемая для перехода в вершину BC.
            /// </summary>
            ToBC = 0x8,

            /// <summary>
            /// Бинарная маска, используемая для перехода в вершину CA.
            /// </summary>
            ToCA = 0x0C,

            /// <summary>
            /// Бинарная маска, используемая для перехода в вершину.
            /// </summary>
            To = 0x0C,

            /// <summary>
            /// Бинарная маска, используемая для сдвига в вершину AB.
            /// </summary>
            ThenToAB = 0x10,

            /// <summary>
            /// Бинарная маска, используемая для обратного сдвига в вершину BC.
            /// </summary>
            ThenToBC = 0x20,

            /// <summary>
            /// Бинарная маска, используемая для обратного сдвига в вершину CA.
            /// </summary>
            ThenToCA = 0x30,

            /// <summary>
            /// Бинарная маска, используемая для обратного сдвига в вершину.
            /// </summary>
            ThenTo = 0x30,

            /// <summary>
            /// Бинарная маска, объединяющая FromAB и ToCA.
            /// </summary>
            FromABToCA = 0xD,

            /// <summary>
            /// Бинарная маска, объединяющая FromBC и ToCA.
            /// </summary>
            FromBCToCA = 0xE,

            /// <summary>
            /// Бинарная маска, объединяющая FromCA и ToBC.
            /// </summary>
            FromCAToBC = 0xB,

            /// <summary>
            /// Бинарная маска, объединяющая FromAB, ToBC и ThenToCA.
            /// </summary>
            FromABToBCThenToCA = 0x39,

            /// <summary>
            /// Бинарная маска, объединяющая FromBC, ToAB и ThenToCA.
            /// </summary>
            FromBCToABThenToCA = 0x36,

            /// <summary>
            /// Бинарная маска, объединяющая FromCA, ToAB и ThenToBC.
            /// </summary>
            FromCAToABThenToBC = 0x27
        }
    }
}
