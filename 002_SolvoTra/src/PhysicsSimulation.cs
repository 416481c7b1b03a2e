/*
 * Advances a simple vehicle model once per call and turns it into engine inputs. Update stores the
 * caller's throttle and brake, then ApplyForces turns them into a net force, integrates velocity,
 * derives an RPM from the current gear ratio and shifts gears at fixed RPM thresholds. The
 * resulting throttle, velocity, RPM and gear persist in mPhysicsParams between calls and are
 * returned.
 */
namespace SolvoTra
{
    public class PhysicsSimulation
    {
        /// <summary>
        /// Divisor that maps velocity times gear ratio to RPM; with a ratio of 2.5, a velocity of
        /// 20 gives 20 * 2.5 / 50 = 1.0.
        /// </summary>
        const float KEngineGearRatio = 50.0f;
        const float kWindResistancePerVelocity = 0.015f;
        const float kFrictionResistance = 1.0f;
        const float KUpShiftingRPM = 0.97f;
        const float KDownShiftRPM = 0.94f;
        const float KThrottleInterpolationTime = 0.05f;

        PhysicsUpdateParams mUpdateParams;
        SolvoTra.IO.VehiclePhysicsControlData mVehiclePhysicsControlData;

        EngineSimulationUpdateParams mPhysicsParams = EngineSimulationUpdateParams.Default;

        float mElapsedTime;

        public PhysicsSimulation(IO.VehiclePhysicsControlData data)
        {
            this.mVehiclePhysicsControlData = data;
        }

        public EngineSimulationUpdateParams Update(PhysicsUpdateParams param, float deltaTime)
        {
            mUpdateParams = param;
            mElapsedTime += deltaTime;

            ApplyForces(deltaTime);

            return mPhysicsParams;
        }

        /// <summary>
        /// Returns the RPM the given velocity would give in the next lower gear (ratio index gear -
        /// 2), or 0 in first gear, so the caller can test it against KDownShiftRPM.
        /// </summary>
        private float GetDownShiftRPM(float velocity, int gear)
        {
            float DownShiftRPM = 0;

            if (mPhysicsParams.Gear > 1)
            {
                DownShiftRPM = (velocity * mVehiclePhysicsControlData.GearRatios[gear - 2]) / KEngineGearRatio;
            }
            return DownShiftRPM;
        }

        private void ApplyForces(float deltaTime)
        {
            // Braking scales throttle down, so full brake cancels it: throttle 0.8 with brake 0.5
            // gives 0.4.
            float Throttle = mUpdateParams.Throttle * (1.0f - mUpdateParams.Brake);
            float Brake = mUpdateParams.Brake;

            mPhysicsParams.Throttle = Throttle;
            float EngineForce       = mVehiclePhysicsControlData.EngineTorque * Throttle * mVehiclePhysicsControlData.GearRatios[mPhysicsParams.Gear - 1];
            float BrakingForce      = Brake * mVehiclePhysicsControlData.BrakingHorsePower;
            float WindResistance    = kWindResistancePerVelocity * mPhysicsParams.Velocity * mPhysicsParams.Velocity;
            float Resistance        = kFrictionResistance * mVehiclePhysicsControlData.Weight;
            // Net force; it is divided by Weight below to get acceleration, and velocity is
            // clamped at 0 so braking and resistance never drive it negative.
            float Acceleration      = EngineForce - BrakingForce - WindResistance - Resistance;

            float Velocity = (mPhysicsParams.Velocity) + (((Acceleration) / mVehiclePhysicsControlData.Weight) * deltaTime);
            if (Velocity < 0)
            {
                Velocity = 0;
            }
            float RPM = (Velocity * mVehiclePhysicsControlData.GearRatios[mPhysicsParams.Gear - 1]) / KEngineGearRatio;

            // Gear is 1-based into GearRatios, so it must stay within 1..5. After an upshift, the
            // downshift test below runs on the new gear in the same call.
            if (RPM > KUpShiftingRPM && mPhysicsParams.Gear != 5)
            {
                mPhysicsParams.Gear += 1;
                RPM = (Velocity * mVehiclePhysicsControlData.GearRatios[mPhysicsParams.Gear - 1]) / KEngineGearRatio;
            }
            if (mPhysicsParams.Gear >= 2 && KDownShiftRPM > GetDownShiftRPM(Velocity, mPhysicsParams.Gear))
            {
                mPhysicsParams.Gear -= 1;
                RPM = (Velocity * mVehiclePhysicsControlData.GearRatios[mPhysicsParams.Gear - 1]) / KEngineGearRatio;
            }
            // In fifth gear with RPM above 1, the step returns before storing velocity and RPM, so
            // both keep their previous values while throttle and any gear change are still kept.
            if (RPM > 1 && mPhysicsParams.Gear == 5)
            {
                return;
            }

            mPhysicsParams.Velocity = Velocity;
            mPhysicsParams.Rpm = RPM;
        }
    }
}
