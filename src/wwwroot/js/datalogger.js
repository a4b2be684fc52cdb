// Chart and report functions that the data logger page calls through JS interop. The chart is
// drawn with chart.js and the report built with jspdf, both loaded before this script.
let clv_chart = null;

function clv_renderChart(payload) {
    const series = (label, data, color, width) => ({
        label, data, borderColor: color, backgroundColor: color, borderWidth: width,
        pointRadius: 0, pointHoverRadius: 5, tension: 0.2
    });
    // A new analysis or unit replaces the chart drawn before.
    if (clv_chart) clv_chart.destroy();
    clv_chart = new Chart(document.getElementById('mainChart'), {
        type: 'line',
        data: {
            labels: payload.labels,
            datasets: [
                series('Product Temp', payload.productTemp, '#C8102E', 2),
                series('Jacket SP', payload.jacketSP, '#aaa', 1.5),
                series('Product SP', payload.productSP, '#666', 1.5)
            ]
        },
        options: {
            // No animation, so the report takes the finished chart as its image.
            animation: false,
            maintainAspectRatio: false,
            interaction: { mode: 'index', intersect: false },
            plugins: { legend: { display: false } },
            scales: { y: { title: { display: true, text: payload.unitLabel } } }
        }
    });
}

function clv_highlightPoint(index) {
    if (!clv_chart) return;
    const active = clv_chart.data.datasets.map((_, datasetIndex) => ({ datasetIndex, index }));
    clv_chart.setActiveElements(active);
    clv_chart.tooltip.setActiveElements(active, { x: 0, y: 0 });
    clv_chart.update();
}

// Returns the one-page report as base64 without a data-URI prefix.
function clv_generatePdf(p) {
    const doc = new window.jspdf.jsPDF({ unit: 'mm', format: 'a4' });
    const f = v => Number(v).toFixed(1);
    doc.setFontSize(16);
    doc.text('Data Logger Report', 14, 18);
    doc.setFontSize(10);
    doc.text([
        `Report date: ${p.reportDate}`,
        `File: ${p.fileName}`,
        `Unit: ${p.unit}`,
        `Data points: ${p.totalPoints}`,
        `Start time: ${p.startTime}    End time: ${p.endTime}`,
        '',
        `Product Temp:  max ${f(p.maxProductTemp)}  min ${f(p.minProductTemp)}  avg ${f(p.avgProductTemp)}`,
        `Jacket SP:  max ${f(p.maxJacketSP)}  min ${f(p.minJacketSP)}  avg ${f(p.avgJacketSP)}`,
        `Product SP:  max ${f(p.maxProductSP)}  min ${f(p.minProductSP)}  avg ${f(p.avgProductSP)}`,
        `Peak product temp at: ${p.peakTempTime}`
    ], 14, 28);
    const canvas = document.getElementById('mainChart');
    doc.addImage(canvas.toDataURL('image/png'), 'PNG', 14, 82, 182, 182 * canvas.height / canvas.width, undefined, 'FAST');
    return btoa(doc.output());
}
