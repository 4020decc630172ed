// Shows the reconnect dialog that ReconnectModal renders in the state the Blazor client reports.
// The client sets the components-reconnect-<state> class on the dialog (the scoped styles show the
// matching *-visible parts) and raises components-reconnect-state-changed with that state.
const reconnectModal = document.getElementById("components-reconnect-modal");
reconnectModal.addEventListener("components-reconnect-state-changed", handleReconnectStateChanged);

const retryButton = document.getElementById("components-reconnect-button");
retryButton.addEventListener("click", retry);

const resumeButton = document.getElementById("components-resume-button");
resumeButton.addEventListener("click", resume);

function handleReconnectStateChanged(event) {
    const state = event.detail.state;
    if (state === "show" || state === "paused") {
        if (!reconnectModal.open) {
            reconnectModal.showModal();
        }
    } else if (state === "hide") {
        reconnectModal.close();
    } else if (state === "retrying") {
        const seconds = document.getElementById("components-seconds-to-next-attempt");
        if (seconds && event.detail.secondsToNextAttempt !== undefined) {
            seconds.innerText = event.detail.secondsToNextAttempt;
        }
    } else if (state === "failed") {
        // Try again by itself when the user comes back to the tab.
        document.addEventListener("visibilitychange", retryWhenDocumentBecomesVisible);
    } else if (state === "rejected") {
        // The server no longer knows this circuit: only a new page load helps.
        location.reload();
    }
}

async function retry() {
    document.removeEventListener("visibilitychange", retryWhenDocumentBecomesVisible);
    try {
        // Reconnects to the same circuit; false when the server dropped it, then try to resume it.
        const successful = await Blazor.reconnect();
        if (!successful) {
            const resumed = await Blazor.resumeCircuit();
            if (!resumed) {
                location.reload();
            } else {
                reconnectModal.close();
            }
        }
    } catch {
        // The server cannot be reached yet: retry when the tab becomes visible again.
        document.addEventListener("visibilitychange", retryWhenDocumentBecomesVisible);
    }
}

async function resume() {
    try {
        const resumed = await Blazor.resumeCircuit();
        if (!resumed) {
            location.reload();
        }
    } catch {
        reconnectModal.classList.replace("components-reconnect-paused", "components-reconnect-resume-failed");
    }
}

async function retryWhenDocumentBecomesVisible() {
    if (document.visibilityState === "visible") {
        await retry();
    }
}
