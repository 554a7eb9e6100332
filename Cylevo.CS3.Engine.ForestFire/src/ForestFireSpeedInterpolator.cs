using System;
using Cylevo.CS3.Model.Common;
using Cylevo.CS3.Model.ForestFire;
using Cylevo.CS3.Source.ForestFire;
using Cylevo.InterMap.Geometry;

namespace Cylevo.CS3.Engine.ForestFire
{
	#region Class: ForestFireSpeedInterpolator

	/// <summary>
	/// Turns a front, flank and rear spread speed into a speed for any direction relative to the
	/// wind, using a pear-shaped curve when front plus rear exceeds twice the flank and an ellipse
	/// otherwise.
	/// </summary>
	internal class ForestFireSpeedInterpolator
	{
		#region private

		/// <summary>
		/// Погода
		/// </summary>
		private Weather _weather;

		private double _cos;
		private double _sin;

		#endregion

		#region public

		/// <summary>
		/// Погода
		/// </summary>
		public Weather Weather
		{
			get { return _weather; }
			set
			{
				// Reassigning the same instance skips validation and keeps the cached
				// trigonometry.
				if (value == _weather)
					return;

				if (value != null)
				{
					if (value.Wind == null)
						throw new NullReferenceException("Отсутствуют данные о ветре");
					
					if (!value.Wind.Direction.HasValue)
						throw new NullReferenceException("Отсутствует значение направления ветра");
					
					if (!value.Wind.Speed.HasValue)
						throw new NullReferenceException("Отсутствует значение скорости ветра");

					// Degrees to radians, for example 90 becomes PI / 2; _cos and _sin are
					// computed here but not read by any shown method.
					var windDirectionRadians = value.Wind.Direction.Value * Math.PI / 180;

					_cos = Math.Cos(windDirectionRadians);
					_sin = Math.Sin(windDirectionRadians);
				}

				_weather = value;
			}
		}

		public Weather.FireHazardClass FireHazard
		{
			get
			{
                // A missing weather or missing hazard class falls back to class I.
                if (_weather == null)
                    return Weather.FireHazardClass.I;

				return _weather.FireHazard ?? Weather.FireHazardClass.I;
			}
		}

		public ForestType ForestType { get; set; }

		public ForestFireType FireType { get; set; }

		/// <summary>
		/// Алгоритм расчёта скоростей на фронте, флангах и в тылу (по умолчанию табличный)
		/// </summary>
		public IForestFireSpeedCalculator ForestFireSpeedCalculator { get; set; } = new TableForestFireSpeedCalculator();

        /// <summary>
        /// Вычислить скорость огня.
        /// </summary>
        /// <param name="angle">Угол в градусах от ветра</param>
        /// <returns>Скорость в метрах в минуту</returns>
		public double CalculateFireSpeed(double angle)
        {
            var frontDzSpeed = ForestFireSpeedCalculator.CalcFrontSpeed(FireHazard, FireType, ForestType, Weather.Wind.Speed.Value);
            var flankDzSpeed = ForestFireSpeedCalculator.CalcFlankSpeed(FireHazard, FireType, ForestType, Weather.Wind.Speed.Value);
            var rearSpeed = ForestFireSpeedCalculator.СalcRearSpeed(FireHazard, FireType, ForestType, Weather.Wind.Speed.Value);

            // Shifts the requested angle by the wind direction plus 90 degrees so zero points
            // along the front; the result can lie outside -PI..PI and is wrapped below.
            var angle2 = (angle + Weather.Wind.Direction.Value + 90) * Math.PI / 180;

            // 'Нормализуем' угол в диапазон от -PI до PI
            if (angle2 < -Math.PI || angle2 > Math.PI)
                angle2 = angle2 - Math.Round((angle2 / (2 * Math.PI))) * (2 * Math.PI);

            double result;
            // Example: front 10, flank 3, rear 1 gives 11 > 6, so the pear curve is used.
            if (frontDzSpeed + rearSpeed > flankDzSpeed * 2)
                result = _InterpolateSpeedPear(frontDzSpeed, flankDzSpeed, rearSpeed, angle2);
            else
                result = CalcSpeedEllipse(frontDzSpeed, flankDzSpeed, rearSpeed, angle2);

            return result;
        }

		/// <param name="angleInRadians">Угол с учетом направления ветра. 
		/// Следует учесть, что этот угол увеличивается по часовой стрелке и 
		/// находится в диапазоне от -pi до +pi, остальные данные указаны 
		/// в метрах в минуту</param>
		/// <returns>Скорость в метрах в минуту</returns>
		private double _InterpolateSpeedPear(double frontSpeed, double flankSpeed, double rearSpeed, double angleInRadians)
		{
			var vf = frontSpeed;
			var vs = flankSpeed;
            var vr = rearSpeed;

			// Within 0.001 radians of straight ahead the front speed is returned directly.
			if (Math.Abs(angleInRadians) < 0.001)
				return vf;

			// Beyond 0.75 * PI radians (135 degrees) either side, the rear speed applies.
			if (Math.Abs(angleInRadians) < System.Math.PI * 0.75)
			{
                var cosm20 = Math.Cos(angleInRadians);

				// Получим угол arcsin((vs - vr) / (vf - vs))
                var asinm = Math.Asin((vs - vr) / (vf - vs));

                // Once the angle minus asinm passes a right angle the rear speed applies; the
                // division inside asinm assumes vf differs from vs, which the pear branch
                // guarantees because vf > vs there.
                if (Math.Abs(angleInRadians) - asinm > Math.PI / 2)
				{
					return vr;
				}
                else if (Math.Abs(angleInRadians) - asinm > 0)
				{
					var speed = vr / Math.Sin(Math.Abs(angleInRadians) - asinm);

                    // If the rear-side speed would exceed the front curve's reach, the front curve
                    // value is used instead.
                    if (speed * speed > (vf - vs) * (vf - vs) - (vs - vr) * (vs - vr) + vr * vr)
                        return (vf - vs) * cosm20 + Math.Sqrt((vf - vs) * (vf - vs) * cosm20 * cosm20 - (vf - vs) * (vf - vs) + vs * vs);

                    return speed;
				}
				else
				{
                    return (vf - vs) * cosm20 + Math.Sqrt((vf - vs) * (vf - vs) * cosm20 * cosm20 - (vf - vs) * (vf - vs) + vs * vs);
				}
			}

            return vr;
		}

		/// <summary>
		/// Получить значение lambda для эллипса иди параболы по углу
		/// </summary>
		/// <param name="angle">Подобно другим вычислениям, от западной точки, в диапазоне -PI:PI</param>
		private double GetLambda(double angle, double frontSpeed, double flankSpeed, double rearSpeed)
		{
			// Bisection over the ellipse parameter until the interval is narrower than 0.01,
			// assuming Atan2 of the point rises with lambda across -PI..PI.
			var minLambda = -Math.PI;
			var maxLambda = Math.PI;
			const double maxError = 0.01;

			while (maxLambda - minLambda > maxError)
			{
				var lambda = (minLambda + maxLambda) / 2.0;
				var point = GetPointOnEllipse(lambda, frontSpeed, flankSpeed, rearSpeed);

				// Наша кривая может отличаться от круга, так что лучше
				// использовать Math.atan2, т.к. он позволил бы использовать окружность как кривую
				var currentAngle = Math.Atan2(point.Y, point.X);

				if (currentAngle > angle)
					maxLambda = lambda;
				else
					minLambda = lambda;
			}

			return (minLambda + maxLambda) * 0.5;
		}

		/// <summary>
		/// Поулчить точку на эллипсе по углу
		/// </summary>
		private PointD GetPointOnEllipse(double lambda, double frontSpeed, double flankSpeed, double rearSpeed)
		{
			// The ellipse centre is shifted by (front - rear) / 2, so lambda 0 gives x = front and
			// lambda PI gives x = -rear.
			var x = Math.Cos(lambda) * (frontSpeed + rearSpeed) * 0.5 + (frontSpeed - rearSpeed) * 0.5;
			var y = Math.Sin(lambda) * flankSpeed;

			return new PointD(x, y);
		}

		/// <summary>
		/// Вычислить скорость по эллипсу
		/// </summary>
		private double CalcSpeedEllipse(double frontSpeed, double flankSpeed, double rearSpeed, double angleInRadians)
		{
			var lambda = GetLambda(angleInRadians, frontSpeed, flankSpeed, rearSpeed);
			
			var point = GetPointOnEllipse(lambda, frontSpeed, flankSpeed, rearSpeed);
			
			return Math.Sqrt(point.X * point.X + point.Y * point.Y);
		}

		#endregion
	}

	#endregion
}
