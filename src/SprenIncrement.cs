// A time-stepped counter: once started, index steps every incEverySec of updated time and GetVal grows by
// incAmount with each step; past timeDurMax, when set, it stops.
public class SprenIncrement {
    public float incEverySec = 1.0f;
    public float incAmount = 1.0f;
    public float timeDurMax = 0.0f;
    public bool started = false;
    public int index = 0;

    float timeDur = 0.0f;

    public SprenIncrement () {

    }

    public SprenIncrement (
        float incEvery,
        float incAmt
    ) {
        this.incEverySec = incEvery;
        this.incAmount = incAmt;
    }

    public void StartTime (
        float t
    ) {
        this.started = true;
        this.timeDur = t;
        this.index = (int)(this.timeDur / this.incEverySec);
    }

    public void UpdateTime (
        float dt
    ) {
        if (!this.started) return;

        this.timeDur += dt;

        if (this.timeDurMax > 0 && this.timeDur > this.timeDurMax) {
            this.Stop();
            return;
        }

        this.index = (int)(this.timeDur / this.incEverySec);
    }

    public void Stop () {
        this.started = false;
        this.timeDur = 0.0f;
        this.index = 0;
    }

    public float GetVal () {
        return this.index * this.incAmount;
    }
}
